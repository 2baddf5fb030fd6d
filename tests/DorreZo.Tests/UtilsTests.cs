using System;
using System.Collections.Concurrent;
using System.Threading;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using Xunit;

namespace DorreZo.Tests
{
    public class UtilsTests : JobTestBase
    {
        [Fact]
        public void UsAddressShowsAStreetRangeOnlyWhenTheNumbersDiffer()
        {
            Assert.Equal("10 - 20  Main St Springfield 12345 USA", Utility.GetLocationAddress(new MachineLocation { Country = "USA", From = "10", To = "20", Address = "Main St", City = "Springfield", Zip = "12345" }));
            Assert.Equal("10  Main St Springfield 12345 USA", Utility.GetLocationAddress(new MachineLocation { Country = "USA", From = "10", To = "10", Address = "Main St", City = "Springfield", Zip = "12345" }));
        }

        [Fact]
        public void HeartbeatThatTheServerRefusesIsLogged()
        {
            MachineLocalPreferenceManager.Instance.MachineName = "PLAYER-1";
            var context = new RecordingSyncContext();

            context.Run(() => Utility.SendScreenshot(false));

            WaitUntil(() => context.IsIdle);
            Assert.NotEmpty(Sent("UpdatePlayerStatus"));
            Assert.Empty(context.Thrown);
        }
    }

    /// <summary>
    /// Runs posted work on the thread pool and keeps what it throws, so an exception that leaves an
    /// async void method started inside Run is seen by the test instead of ending the process.
    /// Idle once every such method and every posted piece of work has finished.
    /// </summary>
    internal sealed class RecordingSyncContext : SynchronizationContext
    {
        public readonly ConcurrentQueue<Exception> Thrown = new ConcurrentQueue<Exception>();
        private int _pending;

        public bool IsIdle => Volatile.Read(ref _pending) == 0;

        public void Run(Action action)
        {
            SynchronizationContext previous = Current;
            SetSynchronizationContext(this);
            try { action(); }
            finally { SetSynchronizationContext(previous); }
        }

        public override void OperationStarted() => Interlocked.Increment(ref _pending);

        public override void OperationCompleted() => Interlocked.Decrement(ref _pending);

        public override void Post(SendOrPostCallback callback, object state)
        {
            Interlocked.Increment(ref _pending);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                SetSynchronizationContext(this);
                try { callback(state); }
                catch (Exception e) { Thrown.Enqueue(e); }
                finally { Interlocked.Decrement(ref _pending); }
            });
        }
    }
}
