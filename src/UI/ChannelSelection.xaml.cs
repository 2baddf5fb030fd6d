/*
 * Loads the customer's channels into a WPF list, lets the user pick one, then saves that choice
 * and restarts playback from a freshly fetched player config. The constructor shows the loader and
 * starts a two-second dispatcher timer whose tick fetches channels and content groups through the
 * WCF client. It filters them against the stored player config's content type and binds them
 * sorted by name, with the playing channel preselected. Selection changes record the chosen row,
 * its container and its index, which the up and down helpers step from. The save path reuses the
 * same timer, swapping which handler `_eventHandler` names, and then fetches and writes a new
 * player config before asking AppRootContainer for a media plan.
 */
using DorreZo.Manager;
using DorreZo.Models.RequestData;
using DorreZo.Models.ResponseData;
using DorreZo.PopUpWindow;
using DorreZo.Service;
using DorreZo.UI.CommonUI;
using DorreZo.UI.Player;
using DorreZo.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DorreZo.UI
{
    /// <summary>
    /// Interaction logic for ChannelSelection.xaml
    /// </summary>
    public partial class ChannelSelection : UserControl
    {
        /// <summary>
        /// `_selectedChannelInfo` is the row the ListBox currently has selected;
        /// `_currentPlayingChannel` is the row built for the stored config's channel, and it is
        /// what gets preselected after loading.
        /// </summary>
        private ChannelListInfo _selectedChannelInfo, _currentPlayingChannel;
        /// <summary>
        /// Channel id from the stored player config; it marks the playing row and lets a save be
        /// skipped when that same channel is chosen again.
        /// </summary>
        private int _currentPlayingChannelID;

        /// <summary>
        /// Read from MachineLocalPreferenceManager in GetChannelAsync; only a value above zero lets
        /// the fetch go ahead, and SaveChannelHandler reuses it.
        /// </summary>
        private double _authToken;
        private int _machineApplicationID;
        /// <summary>
        /// Backing store for the rows; KeyChannelDown uses its count as the upper bound for the
        /// selected index.
        /// </summary>
        private ChannelListInfoModel _channelListInfosModel = new ChannelListInfoModel();
        /// <summary>
        /// One timer serves both the initial load and the deferred save; `_eventHandler` holds the
        /// handler attached to it so that handler can be detached again.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Row whose enter icon was last made visible, so the next selection change can hide it.
        /// </summary>
        ChannelListInfo _lastSelectedItem;

        /// <summary>
        /// Container of the previous selection; ApplyStyleOnSelectedItem resets its border before
        /// styling the new one.
        /// </summary>
        ListBoxItem _lastSelectedListItem;

        EventHandler _eventHandler;
        /// <summary>
        /// Mirrors ChannelListUI.SelectedIndex after each selection change and starts at 0;
        /// KeyChannelUp and KeyChannelDown step from it.
        /// </summary>
        int _selectedChannelListItemIndex;
        public ChannelSelection()
        {
            InitializeComponent();
            // Copies this control's own Visibility onto the loader, so the overlay shows from
            // construction until a load or save path collapses it.
            Loader.Visibility = Visibility;
            DataContext = new CommonUI.UIHeader
            {
                ScreenName = "Channel List",
                IsESCIconShow = Visibility.Visible,
                IsHelpIconShow = Visibility.Visible,
                ScreenIconURI = Utility.GetImageFromName("ic_c_selected.png")
            };

            // The channel fetch runs on the first timer tick, two seconds after construction,
            // rather than inside the constructor.
            _eventHandler = new EventHandler(GetChannelAsyncHandler);
            _dispatcherTimer.Tick += _eventHandler;
            _dispatcherTimer.Interval = TimeSpan.FromSeconds(2);
            _dispatcherTimer.Start();

            ChannelListUI.KeyUp += OnKeyboardKeyPress;
        }

        /// <summary>
        /// Runs once: it detaches itself and stops the timer before fetching, so a later save
        /// scheduled on the same timer is not handled here. The task from GetChannelAsync is not
        /// awaited; that method catches its own exceptions.
        /// </summary>
        private void GetChannelAsyncHandler(object sender, object e)
        {
            _dispatcherTimer.Tick -= _eventHandler;
            _dispatcherTimer.Stop();
            GetChannelAsync();
        }

        /// <summary>
        /// Fetches channels and then content groups for the customer in the stored machine
        /// location, and hands both to FilteredChannelsAndDisplayList on the UI thread. When
        /// offline, when no config or channel id is stored, when token, location id or customer id
        /// is not positive, or when the channel result is empty, nothing is bound and the loader is
        /// left as it is.
        /// </summary>
        private async Task GetChannelAsync()
        {
            try
            {
                if (NetworkUtils.IsNetworkConnected())
                {
                    // Get Player Config
                    PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
                    if (playerConfig != null && playerConfig.ChannelId != 0)
                    {
                        _currentPlayingChannelID = playerConfig.ChannelId;
                        _machineApplicationID = playerConfig.MachineApplicationId;
                        string contentType = playerConfig.ContentType;

                        MachineLocation machineLocation = FileUtils.Instance.GetMachineLocation();
                        _authToken = MachineLocalPreferenceManager.Instance.AuthToken;

                        // `machineLocation?.LocationID > 0` evaluates to false when
                        // machineLocation is null, so the CustomerID access after `&&` is never
                        // reached on null.
                        if (_authToken > 0 && machineLocation?.LocationID > 0 && machineLocation.CustomerID > 0)
                        {
                            await WcfClient.Instance.GetCustomerChannels(_authToken, machineLocation.CustomerID)
                                    .ContinueWith(channelsTask =>
                                    {
                                        // The ContinueWith body may run off the UI thread; the
                                        // work that reads results and touches controls is posted
                                        // to the dispatcher.
                                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action
                                            (async () =>
                                            {
                                                // Result is read only after IsFaulted is checked; a
                                                // faulted request or an empty list ends the load
                                                // here.
                                                if (!channelsTask.IsFaulted &&
                                                channelsTask.Result != null && channelsTask.Result.Count > 0)
                                                {
                                                    List<Channel> channels = Utility.DeserializeObject<List<Channel>>
                                                        (channelsTask.Result);
                                                    await WcfClient.Instance.GetContentGroups(_authToken,
                                                        machineLocation.CustomerID)
                                                        .ContinueWith(contentGroupstask =>
                                                        {
                                                            System.Windows.Application.Current.Dispatcher.BeginInvoke
                                                            (new Action(() =>
                                                            {
                                                                // Content groups are optional: a failed or null
                                                                // response leaves an empty list, and every channel
                                                                // then gets an empty group name.
                                                                List<ContentGroup> contentGroups =
                                                                    new List<ContentGroup>();
                                                                if (!contentGroupstask.IsFaulted &&
                                                                        contentGroupstask.Result != null)
                                                                {
                                                                    contentGroups =
                                                                        Utility.DeserializeObject<List<ContentGroup>>
                                                                        (contentGroupstask.Result);
                                                                }

                                                                FilteredChannelsAndDisplayList
                                                                (channels, contentGroups, contentType);
                                                            }));

                                                        }).ConfigureAwait(false);

                                                }

                                            }));
                                    }).ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Trace.WriteLine("GetChannelAsync:: Error in getting channel:: " + error.Message);
                LogManager.Instance.Log("GetChannelAsync:: Error in getting channel:: " + error.Message, 1);
                Loader.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A channel is listed only if it is active, has exactly the config's content type, and is
        /// not a customer background, template or removed. For example, an active channel with a
        /// matching type but IsTemplate true is rejected.
        /// </summary>
        private bool IsValidChannel(Channel channelDTO, string contentType)
        {
            if (channelDTO.Active == true &&
                channelDTO.ContentType.Equals(contentType) &&
                channelDTO.IsCustomerBackground == false &&
                channelDTO.IsTemplate == false &&
                channelDTO.IsRemoved == false)

            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the title of the first group whose DepartmentId equals the given id. It returns
        /// an empty string for a null or empty list, for no match, or for a null or empty title.
        /// The caller passes the channel's ContentGroupID as the id.
        /// </summary>
        private string GetChannelDepartment(int departmentId, List<ContentGroup> contentGroups)
        {
            if (contentGroups == null || contentGroups.Count == 0)
                return string.Empty;
            var grp = contentGroups.Find(f => f.DepartmentId == departmentId);
            if (grp != null)
                return string.IsNullOrEmpty(grp.Title) ? string.Empty : grp.Title;
            return string.Empty;
        }

        /// <summary>
        /// Builds one ChannelListInfo per valid channel, binds them sorted by ChannelName and
        /// selects the playing channel's row. The finally block hides the loader whether binding
        /// succeeds or throws.
        /// </summary>
        private void FilteredChannelsAndDisplayList(
            List<Channel> channelDTOS, List<ContentGroup> contentGroups, string contentType)
        {
            try
            {
                BasePopUp.Instance.UpdateDismissPopTimer();

                if (channelDTOS?.Count > 0)
                {
                    foreach (Channel channelDTO in channelDTOS)
                    {
                        if (IsValidChannel(channelDTO, contentType))
                        {
                            ChannelListInfo channelListInfo = new ChannelListInfo()
                            {
                                ChannelID = channelDTO.ChannelID,
                                ChannelName = channelDTO.ChannelName,
                                SeqNO = Convert.ToInt32(channelDTO.SeqNo),
                                EnterIconVisibility = Visibility.Collapsed,
                                ContentGroupName = GetChannelDepartment(channelDTO.ContentGroupID, contentGroups)
                            };

                            // Only the playing channel's row starts with its enter icon visible;
                            // if no valid channel matches, `_currentPlayingChannel` is not set
                            // here and no row is preselected.
                            if (_currentPlayingChannelID == channelDTO.ChannelID)
                            {
                                channelListInfo.EnterIconVisibility = Visibility.Visible;
                                _currentPlayingChannel = channelListInfo;
                            }

                            // AddChannel inserts at the front, but the order does not matter here
                            // because the list is sorted by name below.
                            _channelListInfosModel.AddChannel(channelListInfo);
                        }
                    }
                }

                // ItemsSource is a new sorted List, not the ObservableCollection, so list indices
                // follow name order; its length equals the model count that KeyChannelDown checks
                // against.
                ChannelListUI.ItemsSource = _channelListInfosModel.GetAll().OrderBy
                    (o => o.ChannelName).ToList();
                ChannelListUI.DataContext = this;
                // Setting SelectedItem raises SelectionChanged, which shows that row's icon and
                // records its index.
                ChannelListUI.SelectedItem = _currentPlayingChannel;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in OnMediaPlanRetrieved, Msg:{0}", ex.Message);
                LogManager.Instance.Log("Error in OnMediaPlanRetrieved, Msg:{0}", ex.Message);
            }
            finally
            {
                Loader.Visibility = Visibility.Collapsed;
            }
        }

        #region List Selection
        /// <summary>
        /// Hides the previous row's icon, moves the green border, then records the new selection,
        /// its container and its index. The restyle runs before `_lastSelectedListItem` is
        /// reassigned so the old container still gets cleared. When the selection becomes null,
        /// `_selectedChannelInfo` is null and the stored index becomes -1.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Trace.WriteLine("ListBox_SelectionChanged: Current: " + _selectedChannelListItemIndex);

            BasePopUp.Instance.UpdateDismissPopTimer();
            if (_lastSelectedItem != null)
            {
                _lastSelectedItem.EnterIconVisibility = Visibility.Collapsed;
            }
            ApplyStyleOnSelectedItem();

            _selectedChannelInfo = (ChannelListInfo)ChannelListUI.SelectedItem;
            // ContainerFromItem yields null for an item whose container has not been generated,
            // leaving nothing to clear on the next change.
            _lastSelectedListItem = ChannelListUI.ItemContainerGenerator.ContainerFromItem(ChannelListUI.SelectedItem) as ListBoxItem;
            ChannelListUI.ScrollIntoView(ChannelListUI.SelectedItem);
            _lastSelectedItem = _selectedChannelInfo;
            if (_selectedChannelInfo != null)
                _selectedChannelInfo.EnterIconVisibility = Visibility.Visible;
            _selectedChannelListItemIndex = ChannelListUI.SelectedIndex;
        }

        /// <summary>
        /// Up and Down are left to the ListBox's own navigation; every other key, Escape included,
        /// is forwarded to AppRootContainer.
        /// </summary>
        private void OnKeyboardKeyPress(object sender, KeyEventArgs e)
        {
            Trace.WriteLine("OnKeyboardKeyPress >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> " + e.Key.ToString());

            if (e != null && (e.Key == Key.Up || e.Key == Key.Down))
                return;

            AppRootContainer.Instance.KeyboardKeyReceived(e.Key);
        }

        /// <summary>
        /// Sets the previous container's border brush to fully transparent white (alpha 0) and the
        /// current one's to opaque green (255, 82, 167, 72); both keep a thickness of 0.
        /// </summary>
        private void ApplyStyleOnSelectedItem()
        {
            if (_lastSelectedListItem != null)
            {
                _lastSelectedListItem.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
                _lastSelectedListItem.BorderThickness = new Thickness(0);
            }

            ListBoxItem selectedListItem = ChannelListUI.ItemContainerGenerator.ContainerFromItem(
                                                ChannelListUI.SelectedItem) as ListBoxItem;
            if (selectedListItem != null)
            {
                selectedListItem.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 82, 167, 72));
                selectedListItem.BorderThickness = new Thickness(0);
            }
        }
        #endregion List Selection

        /// <summary>
        /// Three outcomes: the already playing channel closes the screen as if Escape were pressed,
        /// and a missing selection or a non-positive ChannelID only hides the loader. Any other
        /// selection shows the loader and schedules SaveChannelHandler on the shared timer.
        /// </summary>
        public void SaveChannelAndResetPlayer()
        {
            try
            {
                // Re-choosing the playing channel makes no server call.
                if (_selectedChannelInfo != null && _currentPlayingChannelID == _selectedChannelInfo.ChannelID)
                {
                    Loader.Visibility = Visibility.Collapsed;
                    AppRootContainer.Instance.KeyboardKeyReceived(Key.Escape);
                    return;
                }
                if (_selectedChannelInfo == null || _selectedChannelInfo.ChannelID <= 0)
                {
                    Loader.Visibility = Visibility.Collapsed;
                    return;
                }
                Loader.Visibility = Visibility.Visible;
                // The save is deferred two seconds through the shared timer, giving the loader
                // overlay time to show. A save still waiting for the tick is unhooked first, so
                // repeated calls before the tick run one save.
                _dispatcherTimer.Tick -= _eventHandler;
                _eventHandler = new EventHandler(SaveChannelHandler);
                _dispatcherTimer.Tick += _eventHandler;
                _dispatcherTimer.Interval = TimeSpan.FromSeconds(2);
                _dispatcherTimer.Start();
            }
            catch (Exception error)
            {
                Trace.WriteLine("SaveChannelAndResetPlayer :: Error in getting player config in saving channel: " + error.Message);
                LogManager.Instance.Log("SaveChannelAndResetPlayer :: Error in getting player config in saving channel: " + error.Message, 1);
                BasePopUp.Instance.Dismiss(true);
            }
        }

        /// <summary>
        /// Saves the selected channel, then fetches this machine's player configs by machine name
        /// and IP. On success the first config is written to file, the current PlayerActivity is
        /// disposed, running tasks are cleared and a media plan is requested for that config. A
        /// fault, a false save result, an empty reply or an "Error" first property dismisses the
        /// popup instead.
        /// </summary>
        async void SaveChannelHandler(object sender, EventArgs e)
        {
            // Detaching and stopping first makes each scheduling produce one save, even though the
            // timer would otherwise keep ticking every two seconds.
            _dispatcherTimer.Tick -= _eventHandler;
            _dispatcherTimer.Stop();
            // The row may have been deselected while the save waited for the tick.
            if (_selectedChannelInfo == null)
            {
                Loader.Visibility = Visibility.Collapsed;
                return;
            }

            await WcfClient.Instance.SaveChannel(_authToken,
                _machineApplicationID, _selectedChannelInfo.ChannelID)
                .ContinueWith(saveChannelTask =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        // The save result is a bool; false is handled the same way as a faulted
                        // request.
                        if (saveChannelTask.IsFaulted || !saveChannelTask.Result)
                        {
                            BasePopUp.Instance.Dismiss(true);
                        }
                        else
                        {
                            // Get the PlayconfigBy Machine Name
                            await WcfClient.Instance.GetPlayerConfigsByMachine(MachineUtils.MachineName,
                                                                        NetworkUtils.MachineIP)
                                .ContinueWith(playerConfigTask =>
                                {
                                    // A failed request closes the popup like a server error.
                                    if (playerConfigTask.IsFaulted)
                                    {
                                        BasePopUp.Instance.Dismiss(true);
                                        return;
                                    }
                                    // This continuation is not posted to the dispatcher, so the
                                    // checks and the file write below may run off the UI thread.
                                    List<object> playerConfigRes = playerConfigTask.Result;
                                    if (playerConfigRes == null || playerConfigRes.Count == 0)
                                    {
                                        // An empty config list clears the machine name in both the
                                        // preference manager and MachineUtils before dismissing.
                                        MachineLocalPreferenceManager.Instance.MachineName = string.Empty;
                                        MachineUtils.MachineName = string.Empty;
                                        BasePopUp.Instance.Dismiss(true);
                                    }
                                    else
                                    {
                                        // The reply is a list of JSON objects; if the first
                                        // property of the first object is named "Error", it is
                                        // treated as a server error rather than a config.
                                        if (((Newtonsoft.Json.Linq.JProperty)((Newtonsoft.Json.Linq.JContainer)playerConfigRes[0]).First).Name == "Error")
                                        {
                                            BasePopUp.Instance.Dismiss(true);
                                            return;
                                        }
                                        List<PlayerConfig> playerConfigs =
                                            Utility.DeserializeObject<List<PlayerConfig>>(playerConfigRes);

                                        if (playerConfigs == null || playerConfigs.Count <= 0)
                                        {
                                            MachineLocalPreferenceManager.Instance.MachineName = string.Empty;
                                            MachineUtils.MachineName = string.Empty;
                                            BasePopUp.Instance.Dismiss(true);
                                        }
                                        else
                                        {
                                            // Only the first config is persisted and used, even
                                            // when several come back.
                                            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG,
                                                                            playerConfigs.ElementAt(0));
                                            // Disposal of the player and the media-plan request
                                            // are posted to the dispatcher because they touch UI
                                            // state, unlike the file write before them.
                                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                if (PlayerActivity.Instance != null)
                                                    PlayerActivity.Instance.Dispose();

                                                Utility.ClearAllRunningTasksAndPreviousQueue();
                                                AppRootContainer.Instance.GetMediaPlanWithLoadingWindow(playerConfigs.ElementAt(0), false, false);
                                            }));
                                        }
                                    }
                                });
                        }
                    }));
                });
        }

        /// <summary>
        /// Public so code outside the control can hide the loader overlay.
        /// </summary>
        public void StopLoader()
        {
            Loader.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the selected row's icon again whenever the pointer moves over the list.
        /// </summary>
        private void ChannelListUI_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_selectedChannelInfo != null)
                _selectedChannelInfo.EnterIconVisibility = Visibility.Visible;
        }

        /// <summary>
        /// A double click and OnSelectChannel both go through the same save path, including its
        /// same-channel and invalid-selection checks.
        /// </summary>
        private void ChannelListUI_DoubleTapped(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SaveChannelAndResetPlayer();
        }

        /// <summary>
        /// Moves the selection one row up; at index 0 the target -1 fails the check and nothing
        /// changes. Setting SelectedIndex raises SelectionChanged, which updates the stored index.
        /// </summary>
        public void KeyChannelUp()
        {
            Trace.WriteLine("KeyChannelUp: Next " + (_selectedChannelListItemIndex - 1) + " Current: " + _selectedChannelListItemIndex);

            if (_selectedChannelListItemIndex - 1 >= 0)
                ChannelListUI.SelectedIndex = _selectedChannelListItemIndex - 1;
        }

        /// <summary>
        /// With 5 channels and index 4, the target 5 is not below 5, so the selection stays on the
        /// last row.
        /// </summary>
        public void KeyChannelDown()
        {
            Trace.WriteLine("KeyChannelDown: Next " + (_selectedChannelListItemIndex + 1) + " Current: " + _selectedChannelListItemIndex);

            if (_selectedChannelListItemIndex + 1 < _channelListInfosModel.ChannelListInfos.Count)
                ChannelListUI.SelectedIndex = _selectedChannelListItemIndex + 1;
        }

        private void OnSelectChannel(object sender, MouseButtonEventArgs e)
        {
            SaveChannelAndResetPlayer();
        }
        /// <summary>
        /// Wraps an ObservableCollection of rows; AddChannel inserts at index 0, so rows sit in
        /// reverse order of adding until the caller sorts them.
        /// </summary>
        public class ChannelListInfoModel
        {
            public ObservableCollection<ChannelListInfo> ChannelListInfos { get; set; }
            public ChannelListInfoModel()
            {
                ChannelListInfos = new ObservableCollection<ChannelListInfo>();
            }

            public void AddChannel(ChannelListInfo channel)
            {
                ChannelListInfos.Insert(0, channel);
            }

            public ObservableCollection<ChannelListInfo> GetAll()
            {
                return ChannelListInfos;
            }

            public void Clear()
            {
                ChannelListInfos.Clear();
            }
        }

        /// <summary>
        /// Row view model; only EnterIconVisibility raises PropertyChanged, so it is the one
        /// property whose later changes reach bound controls, while the others are set when the row
        /// is built.
        /// </summary>
        public class ChannelListInfo : INotifyPropertyChanged
        {
            private Visibility _enterIconVisibility;
            public string ContentGroupName { get; set; }
            public string ChannelName { get; set; }
            public int ChannelID { get; set; }
            public int SeqNO { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public Visibility EnterIconVisibility
            {
                get { return _enterIconVisibility; }
                set
                {
                    _enterIconVisibility = value;
                    // Raises the event on every set, even when the value has not changed.
                    OnPropertyChanged("EnterIconVisibility");
                }
            }
        }
    }
}
