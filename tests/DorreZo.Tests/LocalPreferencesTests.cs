using System.Reflection;
using System.Threading;
using DorreZo.Manager;
using DorreZo.Models;
using Xunit;

namespace DorreZo.Tests
{
    public class LocalPreferencesTests : JobTestBase
    {
        [Fact]
        public void AValueSetOnOneThreadIsNotRevertedByReadsOnAnother()
        {
            MachineLocalPreferenceManager preferences = MachineLocalPreferenceManager.Instance;
            bool done = false;
            // Another service reads a preference that is still unset, over and over.
            var reader = new Thread(() => { while (!Volatile.Read(ref done)) _ = preferences.IsLiveOverride; });
            reader.Start();
            try
            {
                // Each read-back must equal the value just set while the reader thread keeps
                // reading another, unset key; 300 rounds give the two threads many chances to
                // interleave.
                for (int i = 1; i <= 300; i++)
                {
                    preferences.LastPlayedIndex = i;
                    Assert.Equal(i, preferences.LastPlayedIndex);
                }
            }
            finally
            {
                // The volatile write lets the reader's loop see the stop, and Join keeps that
                // thread from outliving this test.
                Volatile.Write(ref done, true);
                reader.Join();
            }
        }

        [Fact]
        public void ValuesSetByOneInstanceAreReadByTheNext()
        {
            MachineLocalPreferenceManager.Instance.MachineName = "PLAYER-1";
            MachineLocalPreferenceManager.Instance.AuthToken = 1234;
            MachineLocalPreferenceManager.Instance.AppUpdateFailedAttemptCount = 2;
            MachineLocalPreferenceManager.Instance.NWStatus = NetworkStatus.NetworkStatusID.LOST_NETWORK_DETECTED;

            // The next start of the player: a new instance reads local_pref.txt.
            typeof(MachineLocalPreferenceManager).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Clearing _instance makes Instance build a new object, so these values can only come
            // from what was saved, not from memory.
            MachineLocalPreferenceManager preferences = MachineLocalPreferenceManager.Instance;

            Assert.Equal("PLAYER-1", preferences.MachineName);
            Assert.Equal(1234, preferences.AuthToken);
            Assert.Equal(2, preferences.AppUpdateFailedAttemptCount);
            Assert.Equal(NetworkStatus.NetworkStatusID.LOST_NETWORK_DETECTED, preferences.NWStatus);
        }
    }
}
