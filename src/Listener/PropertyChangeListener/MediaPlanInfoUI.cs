/*
 * Bindable row for one media item in a plan, holding its ID, file name and title, duration and
 * size strings, and flags for server, local and download state.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace DorreZo.Listener.PropertyChangeListener
{
	public class MediaPlanInfoUI : INotifyPropertyChanged
	{
        private BitmapImage _serverStatusIcon;
        private BitmapImage _localStatusStatusIcon;
        private string _downloadStatus;

        /// <summary>
        /// These auto-properties raise no change notification, so a bound view does not see later
        /// changes to them unless it reads them again.
        /// </summary>
        public int MediaId { set; get; }
        public bool IsExistsOnServer { set; get; }
        public bool IsExistsOnLocal { set; get; }
        public bool IsDownloading { set; get; }
        public string FileName { set; get; }
        public string FileTitle { set; get; }
        public string DurationString { set; get; }
        public string FileSizeString { set; get; }

        /// <summary>
        /// Only the two status icons and DownloadStatus notify listeners when set.
        /// </summary>
        public BitmapImage ServerStatusIcon
        {
            get { return _serverStatusIcon; }

            set
            {
                _serverStatusIcon = value;

                OnPropertyChanged("ServerStatusIcon");
            }
        }

        public BitmapImage LocalStatusStatusIcon
        {
            get { return _localStatusStatusIcon; }

            set
            {
                _localStatusStatusIcon = value;

                OnPropertyChanged("LocalStatusStatusIcon");
            }
        }

        public string DownloadStatus
        {
            get { return _downloadStatus; }

            set
            {
                _downloadStatus = value;

                OnPropertyChanged("DownloadStatus");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
