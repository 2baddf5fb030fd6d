/*
 * Declares the callback and control contracts used between media players, downloads, login,
 * network status, updater downloads and the screen saver; this file only declares signatures. A
 * media player such as the YouTube view implements IMediaPlayer and is handed one IMediaPlayState
 * through SubscribeIMediaPlayState. The player then reports OnStarted, OnContentRenderComplete and
 * OnComplete back through that listener as an item plays.
 */
using System;

namespace DorreZo.Listener
{
    public interface IBaseMedia
    {
        void SchedulePlayNextMediaToPlay(IMediaPlayState mediaPlayState, Models.ResponseData.MediaInfo mediaInfo, DateTime mediaPlayStartTime, CefSharp.Wpf.ChromiumWebBrowser chromiumWebBrowser = null, bool isError = false);
        void CloseCurrentMediaDispatcherIfAny();
    }

    interface ICICMediaPlayer {
        void Dispose();
    }
    

    public interface ICurrentMediaPlay
    {
        void OnMediaChange(Models.ResponseData.MediaInfo mediaInfo);
    }

    public interface IDownload
    {
        void OnDownloadStarted(Models.ResponseData.MediaInfo mediaInfo);
        void OnDownloadProgress(System.Net.DownloadProgressChangedEventArgs currentProgress, Models.ResponseData.MediaInfo mediaInfo);
        void OnDownloadCompleted(Models.ResponseData.MediaInfo mediaInfo);
        void OnDownloadError(Models.ResponseData.MediaInfo mediaInfo);
    }

    

    public interface ILogin
    {
        void OnPlayerLicenseInfo(Models.ResponseData.MachineSSO machineSSOResult);

        void OnShowLoginUIByType(string loginType, PropertyChangeListener.LoginError loginError = null);

        void OnDisplayError(string errorText, Models.SSOClaimDTO sSOClaim);
        void OnDisplayError(string errorText, string licenseKey);
    }

    public interface IMediaPlayState
    {
        /// <summary>
        /// The timed overload reports one item's start and end times and an error flag; the YouTube
        /// player calls it when media ends, fails, times out or cannot be set up.
        /// </summary>
        void OnComplete(DateTime startTime, DateTime endTime, Models.ResponseData.MediaInfo mediaInfo, bool isError = false);
        void OnComplete(bool isClearOldMediaQueue = false);
        void OnStarted(DateTime startTime, double mediaDuration, Models.ResponseData.MediaInfo mediaInfo);
        void OnProgress(long currentPosition, double mediaDuration, Models.ResponseData.MediaInfo mediaInfo);
        void OnContentRenderComplete();
    }

    public interface IMediaPlayer
    {
        void Play();
        void SetMute(bool isMute);
        void Pause();
        void Dispose();
        /// <summary>
        /// In the YouTube player, Play reads the MediaInfo that Prepare stores, so Prepare has to
        /// be called first.
        /// </summary>
        void Prepare(Models.ResponseData.MediaInfo mediaInfo);
        /// <summary>
        /// In the YouTube player, each Subscribe call replaces the previous listener and each
        /// UnSubscribe call sets it to null, so the player holds at most one listener of each kind.
        /// </summary>
        void SubscribeIMediaPlayState(IMediaPlayState mediaPlayState);
        void UnSubscribeIMediaPlayState();
        void SubscribeIBaseMedia(IBaseMedia baseMedia);
        void UnSubscribeIBaseMedia();
    }
    public interface INetworkRecovery
    {
        void ShowNetworkStatus(string networkStatus, int timeout = 0);
    }
    public interface IOPPackageUpdaterExeDownloader
    {
        void OnOPPackageUpdaterExeDownloadCompleted(Models.OPPackageUpdaterExeInfo oPPackageUpdaterExeInfo);
        void OnOPPackageUpdaterExeDownloadError(Models.OPPackageUpdaterExeInfo oPPackageUpdaterExeInfo);
        void OnOPPackageUpdaterExeDownloadError(string error);
    }

    public interface IScreenSaver
    {
        void ExecuteScreenSaverProcess(string status, Models.ResponseData.PlayerConfig playerConfig, bool isScreenSaverDetectedAtAppStartUp = false);
    }
}
