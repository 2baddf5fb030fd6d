using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Backend;
using DorreZo.Utils;
using Xunit;

namespace DorreZo.Tests
{
    /// <summary>
    /// Each test starts with empty player folders, fresh non-WPF singletons and the backend
    /// stand-in listening on the port that the tests' App.config names, with its own data folder.
    /// </summary>
    public abstract class JobTestBase : IDisposable
    {
        public const int Port = 18085;
        protected readonly string DataFolder;
        protected readonly BackendServer Backend;

        protected JobTestBase()
        {
            ResetSingletons();
            // The program joins its paths with "\", so off Windows its files sit beside the
            // folders with the folder's name and a backslash in front of their own.
            foreach (DirectoryInfo directory in new[] { FileUtils.Instance.MediaDirectory, FileUtils.Instance.ArchiveDirectory })
            {
                foreach (FileInfo file in directory.GetFiles().Concat(directory.Parent.GetFiles().Where(f => f.Name.StartsWith(directory.Name + "\\"))))
                    file.Delete();
            }
            DataFolder = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "media"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "updates"));
            Backend = new BackendServer(Port, DataFolder);
            Backend.Start();
        }

        private static IEnumerable<Type> ProgramTypes(params string[] namespaces)
        {
            Type[] types;
            try { types = typeof(PlayerApp).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.Where(t => namespaces.Contains(t.Namespace));
        }

        private static void ResetSingletons()
        {
            foreach (Type type in ProgramTypes("DorreZo.Service", "DorreZo.Manager", "DorreZo.Utils"))
            {
                try { type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null); }
                catch (Exception) { } // a WPF type cannot be loaded under Mono
            }
        }

        /// <summary>
        /// Ends the threads of the services that a test started. An interrupt that lands in a log
        /// call's file read is swallowed there, so it is repeated; a thread left running blocks the
        /// runner's shutdown under Mono.
        /// </summary>
        private static void EndServiceThreads()
        {
            foreach (Type type in ProgramTypes("DorreZo.Service"))
            {
                object service = type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
                Thread thread = service == null ? null : type.GetField("serviceThread", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(service) as Thread;
                if (thread == null)
                    continue;
                type.GetMethod("StopService").Invoke(service, null);
                for (int i = 0; i < 50 && thread.IsAlive; i++)
                {
                    thread.Interrupt();
                    thread.Join(100);
                }
            }
        }

        /// <summary>The stand-in answers the template with this JSON.</summary>
        protected void Reply(string template, string json)
        {
            File.WriteAllText(Path.Combine(DataFolder, template + ".json"), json);
        }

        protected List<BackendRequest> Sent(string template)
        {
            return Backend.Requests.Where(r => r.Template == template).ToList();
        }

        protected static void WaitUntil(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        public virtual void Dispose()
        {
            EndServiceThreads();
            Backend.Dispose();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Under Mono a continuation that names a WPF type fails as a whole, and an async void method
    /// rethrows that on the thread pool, which ends the test process. Code started inside Run keeps
    /// this context through its awaits, so such a failure is kept in Thrown instead. Idle once every
    /// async void method started inside Run and every piece of work posted here has finished.
    /// </summary>
    internal sealed class CatchingSyncContext : SynchronizationContext
    {
        public readonly ConcurrentQueue<Exception> Thrown = new ConcurrentQueue<Exception>();
        private int _pending;

        public bool IsIdle => Volatile.Read(ref _pending) == 0;

        public static CatchingSyncContext Run(Action action)
        {
            var context = new CatchingSyncContext();
            SynchronizationContext previous = Current;
            SetSynchronizationContext(context);
            try { action(); }
            finally { SetSynchronizationContext(previous); }
            return context;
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
