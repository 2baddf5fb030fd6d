using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Service;
using DorreZo.Utils;
using Xunit;

namespace DorreZo.Tests
{
    /// <summary>
    /// The updater is offered by the stand-in's updates/op_updater_version.txt and downloaded into
    /// the current folder; the application version comes from updates/op_package_version.txt.
    /// </summary>
    public class ApplicationUpdateTests : JobTestBase
    {
        private const string UpdaterName = "op_updater_test.exe";
        /// <summary>
        /// 3000 bytes whose values run 0 to 255 and wrap, since the cast keeps only the low byte.
        /// The FileSize offered below is this length, so a whole download matches it.
        /// </summary>
        private static readonly byte[] UpdaterBytes = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
        // Where the player puts the updater (it joins the folder and the name with "\").
        private readonly string _updaterFile = FileUtils.Instance.OPPackageUpdaterEXEDirectory.FullName + "\\" + UpdaterName;

        public ApplicationUpdateTests()
        {
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { IsAutoAppUpdate = true });
            File.WriteAllText(Path.Combine(DataFolder, "updates", "op_updater_version.txt"),
                "{\"Name\":\"" + UpdaterName + "\",\"PackageDownloadURL\":\"http://127.0.0.1:" + Port + "/opwin/" + UpdaterName + "\",\"FileSize\":" + UpdaterBytes.Length + ",\"Version\":\"2.0\"}");
            File.WriteAllBytes(Path.Combine(DataFolder, "updates", UpdaterName), UpdaterBytes);
            // Start without an updater in place, so the bytes checked in the first test can only
            // come from a download.
            File.Delete(_updaterFile);
        }

        [Fact]
        public void NewerPackageDownloadsTheUpdaterAndCountsTheStartAttempt()
        {
            SetAttempts(0, 0);
            SetPackageVersion("99.0.0.0");

            ApplicationUpdateService.Instance.StartService();
            try
            {
                // The start attempt is counted once the updater is in place, so a count of 1 marks
                // the end of that pass.
                WaitUntil(() => SavedPreference()?.AppUpdateFailedAttemptCount == 1);
            }
            finally
            {
                // Stopped in finally so the service thread does not outlive a failed wait.
                ApplicationUpdateService.Instance.StopService();
            }

            Assert.Equal(UpdaterBytes, File.ReadAllBytes(_updaterFile));
            // The attempt time is stored as ticks.
            Assert.Equal(DateTime.Now.Date, new DateTime(SavedPreference().LastAppUpdateAttemptTime).Date);
        }

        [Fact]
        public void SameVersionResetsTheAttemptCounter()
        {
            SetAttempts(2, DateTime.Now.Ticks);
            SetPackageVersion(Assembly.GetAssembly(typeof(PlayerApp)).GetName().Version.ToString());
            // With the updater already present, the reflected call runs to the end before
            // returning.
            File.WriteAllBytes(_updaterFile, UpdaterBytes);

            CheckForUpdate();

            Assert.Equal(0, SavedPreference().AppUpdateFailedAttemptCount);
            Assert.Equal(0, SavedPreference().LastAppUpdateAttemptTime);
        }

        [Fact]
        public void ThreeFailedAttemptsTodayStopTheUpdate()
        {
            SetAttempts(3, DateTime.Now.Ticks);
            SetPackageVersion("99.0.0.0");
            File.WriteAllBytes(_updaterFile, UpdaterBytes);

            CheckForUpdate();

            // The updater offer is still read, but with three failed attempts today the package
            // version is never asked for.
            Assert.Contains(Backend.Requests, r => r.Path.Contains("op_updater_version.txt"));
            Assert.DoesNotContain(Backend.Requests, r => r.Path.Contains("op_package_version.txt"));
            Assert.Equal(3, SavedPreference().AppUpdateFailedAttemptCount);
        }

        public override void Dispose()
        {
            File.Delete(_updaterFile);
            base.Dispose();
        }

        /// <summary>
        /// One pass of the service loop. With the updater already in place it runs to the end
        /// before returning.
        /// </summary>
        private static void CheckForUpdate()
        {
            // Bound to the private method by name, so renaming it fails here only at run time.
            typeof(ApplicationUpdateService).GetMethod("GetOPUpdaterExeInfo", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(ApplicationUpdateService.Instance, null);
        }

        private void SetPackageVersion(string version)
        {
            File.WriteAllText(Path.Combine(DataFolder, "updates", "op_package_version.txt"), "{\"Version\":\"" + version + "\"}");
        }

        private static void SetAttempts(int count, long time)
        {
            MachineLocalPreferenceManager.Instance.AppUpdateFailedAttemptCount = count;
            MachineLocalPreferenceManager.Instance.LastAppUpdateAttemptTime = time;
        }

        private static MachineLocalPreference SavedPreference()
        {
            return FileUtils.Instance.ReadFile<MachineLocalPreference>(FileUtils.FILENAME_LOCAL_PREFERENCE);
        }
    }
}
