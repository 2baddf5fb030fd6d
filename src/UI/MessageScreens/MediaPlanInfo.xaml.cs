/*
 * Shows the locally stored media plan as a list of rows with duration, size and server and local
 * status icons. The constructor loads it once: when the network is connected and a player config
 * exists, plan items from FileUtils become MediaPlanInfoUI rows in an ObservableCollection bound
 * to MediaPlanList. The key handler drops Up and Down and forwards other keys to AppRootContainer.
 * Selection moves through KeyChannelUp and KeyChannelDown, which use the index tracked by the
 * selection-changed handler.
 */
namespace DorreZo.UI.MessageScreens
{
    using Listener;
    using Manager;
    using Models.ResponseData;
    using Models.RequestData;
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Utils;
    using DorreZo.PopUpWindow;
    using DorreZo.Listener.PropertyChangeListener;
    using System.Globalization;

    /// <summary>
    /// Logika interakcji dla klasy MediaPlanInfo.xaml
    /// </summary>
    public partial class MediaPlanInfo : UserControl
    {

        /// <summary>
        /// Holds the rows. Add inserts at index 0, so rows appear in reverse input order: items A,
        /// B, C are listed as C, B, A.
        /// </summary>
        public class MediaPlanInfoModel
        {
            public ObservableCollection<MediaPlanInfoUI> MediaInfoUIs { get; set; }

            public MediaPlanInfoModel()
            {
                MediaInfoUIs = new ObservableCollection<MediaPlanInfoUI>();
            }

            public void Add(MediaPlanInfoUI show)
            {
                MediaInfoUIs.Insert(0, show);

            }
            public void Clear()
            {
                MediaInfoUIs.Clear();
            }
        }

        private PlayerConfig _pc;
        private readonly MediaPlanInfoModel _mediaPlanInfoModel;
        /// <summary>
        /// Mirrors MediaPlanList.SelectedIndex as last reported by ListBox_SelectionChanged. It
        /// starts at 0.
        /// </summary>
        private int _selectedMediaPlanItemIndex;


        // Public constructor used when creating an instance from code behind
        public MediaPlanInfo()
        {
            InitializeComponent();
            MediaPlanList.KeyUp += OnKeyboardKeyPress;
            // The header is the control's DataContext; MediaPlanList later gets its own.
            var header = new CommonUI.UIHeader { ScreenName = "Media Plan", ScreenIconURI = Utils.Utility.GetImageFromName("ic_3_selected.png") };
            DataContext = header;

            this._mediaPlanInfoModel = new MediaPlanInfoModel();

            // Loads the plan once at construction; nothing here refreshes the list later.
            OnContentRendered();
        }
            
        #region Keyboard Press Events

        /// <summary>
        /// Up and Down are not forwarded, so list navigation stays in this screen. Every other key
        /// goes to the application root.
        /// </summary>
        private void OnKeyboardKeyPress(object sender, KeyEventArgs e)
        {
            Trace.WriteLine("MediaPlanInfo::OnKeyboardKeyPress >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> " + e.Key);
            DorreZo.Manager.LogManager.Instance.Log("MediaPlanInfo::OnKeyboardKeyPress " + e.Key, (int)LogManager.LOGLEVEL.LOGLEVEL_OFF);

            if (e != null && e.Key == Key.Up) { return; }
            if (e.Key == Key.Down) { return; };

            AppRootContainer.Instance.KeyboardKeyReceived(e.Key);
        }

        #endregion

        private void OnContentRendered()
        {
            GetMediaPlan();
        }

        

        /// <summary>
        /// With no network or no player config it returns and the list stays empty. An exception
        /// while reading the local plan is only traced.
        /// </summary>
        private void GetMediaPlan()
        {
            if (!NetworkUtils.IsNetworkConnected()) { return;  }
            _pc = FileUtils.Instance.GetPlayerConfig();
            if (_pc == null) { return; }

            try
            {
                OnMediaPlanRetrieved(FileUtils.Instance.GetMediaPlan().ToArray(), _pc.ChannelName);
            }
            catch(Exception e)
            {
                Trace.Write("GetMediaPlan:: Error in getting mediaplan from local: " + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the rows from scratch. A null array is logged and leaves the previous rows in
        /// place. The downloading flag compares the full FileName, before the path is stripped.
        /// </summary>
        private void OnMediaPlanRetrieved(MediaInfo[] mediaplanItems, string channelName, string currentDownloadingFileName = null)
        {
            try
            {
                if (mediaplanItems != null)
                {
                    _mediaPlanInfoModel.Clear();

                    int totalFiles = 0, loadedFiles = 0;
                    foreach (var mediaplanitem in mediaplanItems)
                    {
                        var culture = new CultureInfo("en-US");
                        // Parses with en-US and only a decimal point allowed, so "12.5" gives
                        // 12.5. Text such as "1,200" or " 12" fails and gives 0.
                        double.TryParse(mediaplanitem.Duration, System.Globalization.NumberStyles.AllowDecimalPoint, culture, out double mdDuration);
                        // Web or network URLs count as present locally.
                        var model = new MediaPlanInfoUI
                        {
                            MediaId = mediaplanitem.MediaID,
                            DurationString = Utility.GetDurationString(mdDuration),
                            FileName = System.IO.Path.GetFileName(mediaplanitem.FileName),
                            FileTitle = mediaplanitem.MediaTitle,
                            IsExistsOnLocal = mediaplanitem.IsWebOrNetworkURL() || mediaplanitem.IsExistsLocal,
                            IsExistsOnServer = mediaplanitem.IsExistsOnServer,
                            FileSizeString = Utility.GetFileSize(mediaplanitem.FileSize),
                            IsDownloading = currentDownloadingFileName == mediaplanitem.FileName
                        };

                        if (model.IsExistsOnServer)
                            model.ServerStatusIcon = Utility.GetImageFromName("greentick.png");
                        else
                            model.ServerStatusIcon = Utility.GetImageFromName("redcross.png");

                        // The downloading icon takes priority over the local presence icon.
                        if (model.IsDownloading)
                        {
                            model.LocalStatusStatusIcon = Utility.GetImageFromName("ic_downloading.png");
                        }
                        else
                        {
                            if (model.IsExistsOnLocal)
                                model.LocalStatusStatusIcon = Utility.GetImageFromName("greentick.png");
                            else
                                model.LocalStatusStatusIcon = Utility.GetImageFromName("redcross.png");
                        }
                        

                        _mediaPlanInfoModel.Add(model);
                        totalFiles++;
                        if(model.IsExistsOnLocal)
                            loadedFiles++;

                        // The title ends up showing the total row count. An empty array clears the
                        // rows but leaves the previous title text.
                        TitleMPSize.Text = $"Title ({totalFiles.ToString()})";
                    }

                    // Because the source is an ObservableCollection, later Clear and Add calls
                    // show up in the list without rebinding.
                    MediaPlanList.ItemsSource = _mediaPlanInfoModel.MediaInfoUIs;
                    MediaPlanList.DataContext = this;
                }
                else
                {
                    Trace.WriteLine("Error in OnMediaPlanRetrieved");
                    DorreZo.Manager.LogManager.Instance.Log("Error in OnMediaPlanRetrieved", (int)LogManager.LOGLEVEL.LOGLEVEL_OFF);
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("Error in OnMediaPlanRetrieved, Msg:{0}", e.Message);
                DorreZo.Manager.LogManager.Instance.Log("Error in OnMediaPlanRetrieved, Msg:{0}", e.Message);
            }
        }

        
        /// <summary>
        /// Any selection change calls BasePopUp.Instance.UpdateDismissPopTimer, then records the
        /// new index. The trace shows the old index.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Trace.WriteLine("ListBox_SelectionChanged: Current: " + _selectedMediaPlanItemIndex);
            BasePopUp.Instance.UpdateDismissPopTimer();
            _selectedMediaPlanItemIndex = MediaPlanList.SelectedIndex;
        }

        /// <summary>
        /// Moves the selection up one row and does nothing at index 0. Setting SelectedIndex raises
        /// SelectionChanged, which updates the tracked index.
        /// </summary>
        public void KeyChannelUp()
        {
            Trace.WriteLine("KeyChannelUp: Next " + (_selectedMediaPlanItemIndex - 1) + " Current: " + _selectedMediaPlanItemIndex);

            if ((_selectedMediaPlanItemIndex - 1) >= 0)
                MediaPlanList.SelectedIndex = _selectedMediaPlanItemIndex - 1;
        }

        /// <summary>
        /// Moves the selection down one row and stops at the last one: with 5 rows, index 4 stays
        /// put.
        /// </summary>
        public void KeyChannelDown()
        {
            Trace.WriteLine("KeyChannelDown: Next " + (_selectedMediaPlanItemIndex + 1) + " Current: " + _selectedMediaPlanItemIndex);

            if ((_selectedMediaPlanItemIndex + 1) < _mediaPlanInfoModel.MediaInfoUIs.Count)
                MediaPlanList.SelectedIndex = _selectedMediaPlanItemIndex + 1;
        }
    }

  
}
