/*
 * Shows a one-line download status for a media item. The most recently built control is exposed
 * through Instance. Both update methods post their text change to the application dispatcher, so
 * callers on the download's own thread never touch the control directly.
 */
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using System;
using System.Net;
using System.Windows.Controls;

namespace DorreZo.UI.MessageScreens
{
    /// <summary>
    /// Interaction logic for DownloadingContent.xaml
    /// </summary>
    public partial class DownloadingContent : UserControl
    {
        /// <summary>
        /// Every constructor call sets this, so it points at the newest control, or is null before
        /// any is built.
        /// </summary>
        private static DownloadingContent _instance;
        public static DownloadingContent Instance { get { return _instance; } }

        public DownloadingContent()
        {
            InitializeComponent();
            _instance = this;
        }

        public void OnDownloadStarted(MediaInfo mediaInfo)
        {
            App.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The start message always shows 0 received and 0 percent.
                DownloadingText.Text = string.Format("Downloading: {0} [{1}/{2} {3}%]", mediaInfo.MediaTitle, 0, Utility.GetFileSize(mediaInfo.FileSize), 0);
            }));
        }
        public void OnDownloadProgress(DownloadProgressChangedEventArgs currentProgress, MediaInfo mediaInfo)
        {
            double percent = 0;
            // A zero or unknown total leaves the percent at 0. Otherwise the long division
            // truncates, e.g. 1,000 of 3,000 bytes gives 33.
            if (currentProgress.TotalBytesToReceive > 0)
                percent = (currentProgress.BytesReceived * 100) / currentProgress.TotalBytesToReceive;
            App.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                DownloadingText.Text = string.Format("Downloading: {0} [{1}/{2} {3}%]", mediaInfo.MediaTitle, Utility.GetFileSize(currentProgress.BytesReceived), Utility.GetFileSize(mediaInfo.FileSize), percent);
            }));
        }
    }
}
