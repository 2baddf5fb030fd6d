/*
 * Runs the player's main window: it swaps full-screen screens in and out of one grid, drives the
 * start-up chain, and maps keyboard and mouse input to popups and window modes. Start-up for a
 * configured machine goes from a network check to server authorization, player config, machine
 * location, service hours and media plan, then opens the player and loads screen designs. Each
 * step is scheduled on one shared DispatcherTimer, and each server reply is handled back on the UI
 * dispatcher. The current screen and popup fields decide how each key is handled, and
 * AppEnteredInFullScreenMode decides whether drags and resizes are passed on to the player view.
 */
using DorreZo.Manager;
using DorreZo.Player.Manager;
using DorreZo.PopUpWindow;
using DorreZo.Service;
using DorreZo.UI;
using DorreZo.UI.CommonUI;
using DorreZo.UI.Feature;
using DorreZo.UI.Login;
using DorreZo.UI.MessageScreens;
using DorreZo.UI.Player;
using DorreZo.Utils;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using DorreZo.ScreenSaver;
using Newtonsoft.Json;
using DorreZo.Listener;
using DorreZo.Models.ResponseData;
using System.Collections.Generic;
using System.IO;
using Size = System.Drawing.Size;

namespace DorreZo
{
    /// <summary>
    /// Interaction logic for AppRootContainer.xaml
    /// </summary>
    public partial class AppRootContainer : Window, IScreenSaver
    {
        /// <summary>
        /// Holds the window that Instance returns. The constructor sets it to itself, so the most
        /// recently constructed window is the one every Instance call returns.
        /// </summary>
        private static AppRootContainer _instance;
        /// <summary>
        /// The one handler now attached to _showUIDispatcherTimer, or null when no start-up step is
        /// pending. The schedule and stop methods unhook exactly this delegate, so they never
        /// detach an unrelated handler.
        /// </summary>
        EventHandler _eventHandler;
        /// <summary>
        /// Shared by every start-up step and by ScheduleShowUIDispatcherTimer, so at most one
        /// scheduled step is pending at a time.
        /// </summary>
        private readonly DispatcherTimer _showUIDispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Debounce timer for resizing: 1000 ms after the last SizeChanged it fires
        /// App_resizeChangeEnded, which then disables it.
        /// </summary>
        private readonly DispatcherTimer _resizeTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 1000) };

        /// <summary>
        /// Win32 call that returns the handle of the active window attached to the calling thread's
        /// message queue, or a null handle when that thread has none.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetActiveWindow();

        /// <summary>
        /// True in full-screen mode and false in the resizable windowed mode. It starts true in the
        /// constructor and is flipped by the F, W and 0 keys. The resize and mouse-up handlers only
        /// push new sizes to the player when it is false.
        /// </summary>
        public bool AppEnteredInFullScreenMode { get; set; }

        /// <summary>
        /// Compares each WPF window's native handle with GetActiveWindow, so it returns whichever
        /// of this app's windows currently has focus. With no match it falls back to
        /// Application.Current.MainWindow.
        /// </summary>
        public Window ApplicationWindow
        {
            get
            {
                return Application.Current.Windows.OfType<Window>()
                                  .FirstOrDefault(window =>
                                                  new WindowInteropHelper(window).Handle
                                                  == GetActiveWindow()) ?? Application.Current.MainWindow;

            }
        }
        /// <summary>
        /// Creates a window on first use if none has been built yet. Otherwise it returns the
        /// window that the constructor stored.
        /// </summary>
        public static AppRootContainer Instance
        {
            get
            {
                if (null == _instance) { _instance = new AppRootContainer(); }
                return _instance;
            }

        }

        /// <summary>
        /// Last key passed to HandleKey. The KeyUp handler compares the next key against it to drop
        /// repeats. Here it is reset to Key.None only by the S key on a touch channel.
        /// </summary>
        public Key CurrentKeyPressed
        {
            get; set;
        }

        /// <summary>
        /// Main screen currently shown in RootContainer. Key handling and the screen-saver path
        /// branch on its type: LoginContainer, PlayerActivity or AppInitializingWindow.
        /// </summary>
        private UserControl _childUserControl;

        /// <summary>
        /// Previous screen placed by NavigateFrame, kept so that a PlayerActivity or LoginContainer
        /// can be disposed when it is replaced.
        /// </summary>
        private UserControl _lastFrame;

        /// <summary>
        /// Popup opened most recently through the key handlers or DisplayQuitAppScreen. Digit,
        /// arrow, Return and Escape keys are routed to it according to its type.
        /// </summary>
        public UserControl PopupControl
        {
            get; set;
        }

        /// <summary>
        /// Set true by each SizeChanged. It goes back to false when the debounce fires, or when F
        /// or W switches the player to full screen.
        /// </summary>
        public bool IsBeingResized
        {
            get; set;
        }

        /// <summary>
        /// Exposes the XAML grid that holds the current screen, so other classes can reach it
        /// through Instance.
        /// </summary>
        public Grid RootAppContainer => RootContainer;

        public AppRootContainer()
        {
            try
            {
                // The window starts in full-screen mode, so the resize and mouse-up handlers do
                // not push sizes to the player until F or W switches it to windowed mode.
                AppEnteredInFullScreenMode = true;
                InitializeComponent();
                // Stored before anything else runs, so code reached from here through Instance
                // gets this window and does not construct a second one.
                _instance = this;
                TitleBarOverlay.Children.Add(TitleBar.Instance);
                NetworkStatus.Children.Add(new NetworkStatusUI());
                // The loading screen goes in first, so something is visible while PlayerApp
                // initializes and the saved machine name is read.
                NavigateFrame(new AppInitializingWindow());
                PlayerApp.Instance.Init();
                PlayerApp.Instance.IsSleepStatusReported = true;
                string savedMachineName = MachineLocalPreferenceManager.Instance.MachineName;
                // From here on, any exception that nothing catches goes to App_UnhandledException,
                // which restarts the app.
                AppDomain.CurrentDomain.UnhandledException += App_UnhandledException;
                // An empty saved machine name means this machine has not been set up yet. The
                // login screen is then shown and the start-up chain does not run. Otherwise
                // start-up begins with the network check.
                if (string.IsNullOrEmpty(savedMachineName))
                {
                    NavigateFrame(new LoginContainer());
                }
                else
                {
                    CheckNetworkThenServerConnection();
                }

                // Preview (tunnelling) events reach this window before any child control. That
                // lets drags, title bar clicks and blocked right clicks be handled ahead of the
                // screens.
                this.PreviewMouseDown += App_PreviewMouseDown;
                this.PreviewMouseUp += App_PreviewMouseUp;
                this.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
                this.PreviewMouseRightButtonUp += OnPreviewMouseRightButtonUp;
                // The pointer entering the window shows the title bar and counts as user
                // interaction for the player.
                this.MouseEnter += delegate (object e, MouseEventArgs f)
                {
                    Trace.WriteLine("Mouse enter in app");
                    TitleBar.Instance.ShowTitleBar();
                    if (PlayerActivity.Instance != null) PlayerActivity.Instance.OnUserInteraction();
                };
                this.MouseLeave += delegate (object e, MouseEventArgs f)
                {
                    Trace.WriteLine("Mouse Leave in app");
                    TitleBar.Instance.HideTitleBar();
                };
                // Handles the window being brought back after an automatic minimize. When the
                // window is already maximized it only logs and returns.
                Activated += delegate (object e, EventArgs f)
                {
                    Trace.WriteLine("App Activated >>>>>>>>>>>>>>>>>>>>>>>>>");

                    if (WindowState == WindowState.Maximized)
                    {
                        Trace.WriteLine("App is already being in maximized mode.");
                        return;
                    }

                    // Runs only when the app was minimized automatically and is not in the middle
                    // of an automatic maximize. Both flags are cleared first, so a later
                    // activation does not repeat this block.
                    if (!PlayerApp.Instance.IsAppGettingAutoMaximize && PlayerApp.Instance.IsAppGettingAutoMinimized)
                    {
                        PlayerApp.Instance.IsAppGettingAutoMaximize = false;
                        PlayerApp.Instance.IsAppGettingAutoMinimized = false;
                        Trace.WriteLine("timer_Tick::ScreenSaver, Setp 9");
                        Trace.WriteLine("Activated>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
                        var playerConfig = FileUtils.Instance.GetPlayerConfig();
                        // With screen-saver mode on, the screen-saver manager is told that the
                        // player started in that mode, before the idle check below.
                        if (playerConfig != null && playerConfig.IsScreenSaverModeOn)
                        {
                            ScreenSaverManager.Instance.PlayerStartedInScreenSaverMode();
                        }
                        // When the screen-saver manager did not start the player in idle mode, the
                        // player is maximized and started from the saved config.
                        if (!ScreenSaverManager.Instance.IsPlayerAutoStartedOnIdleMode)
                        {
                            PlayerApp.Instance.MaximizePlayer();
                            StartPlayer();
                        }

                        
                    }
                    // Reached on every activation that is not already maximized, so the title bar
                    // is hidden again once the window comes back.
                    TitleBar.Instance.HideTitleBar();

                };
                Deactivated += delegate (object e, EventArgs f)
                {
                    Trace.WriteLine("Deactivated >>>>>>>>>>>>>>>>>>>>>>>>>" + WindowState.ToString());
                    
                };
                // SizeChanged and the debounce timer work as a pair. App_resizeChange restarts
                // _resizeTimer on each change, and its Tick handler App_resizeChangeEnded runs
                // once the size has been still for a second. The handler is kept in a field so the
                // same delegate stays attached.
                SizeChanged += App_resizeChange;
                _resizeEventHandler = App_resizeChangeEnded;
                _resizeTimer.Tick += _resizeEventHandler;
                StateChanged += Window_StateChanged;

                TitleBarOverlay.IsVisibleChanged += TitleBarOverlayVisibilityChange;

                MachineUtils.GetMonitors();
                MakeTitleBarTransparent();
                Utility.SetupTraceListener();

                // Queued on the dispatcher instead of being called inline, so the screenshot and
                // asset report run after the constructor has returned and the dispatcher is free.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Utility.SendScreenshot(true);
                    Utility.ReportAsset();
                }));


            }
            catch (Exception e)
            {
                // Any failure in the set-up above is logged, and the rest of that block is
                // skipped. The auto-start registration and the sleep-status write below still run.
                Trace.WriteLine("Error in init App root container :: " + e.Message);
                LogManager.Instance.Log("Error in init App root container :: " + e.Message, 1);
            }
            try
            {
                // Set the auto start applicaton when the system boots
                var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                // Writes a "dorrezo" value under the current user's Run key that points at this
                // assembly's path, so Windows starts it at user sign-in. If the key cannot be
                // opened, OpenSubKey returns null, the call throws, and the catch logs it.
                key.SetValue("dorrezo", System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in registering auto start app on system boot :: " + e.Message);
                LogManager.Instance.Log("Error in registering auto start app on system boot :: " + e.Message, 1);
            }

            // Marks the machine as awake ("0") each time the window is built. This line sits
            // outside both try blocks, so an exception here leaves the constructor.
            Utility.SaveMachineAttribute((int)Models.MachineAttribute.MachineAttributeID.SLEEP_STATUS, "0");
        }

        /// <summary>
        /// Only logs each window state change. Size handling happens in the SizeChanged and timer
        /// handlers.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            Trace.WriteLine("App window state:  >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>" + WindowState.ToString());

        }

        /// <summary>
        /// Marking the tunnelling right-button events handled stops them, and their bubbling
        /// counterparts, from reaching child controls. Handlers registered for handled events are
        /// the exception. As a result, right clicks do nothing inside the app.
        /// </summary>
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        // Handle the MouseRightButtonUp event on the parent window.
        private void OnPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Keeps the title bar auto-hide in step with the overlay's visibility.
        /// </summary>
        private void TitleBarOverlayVisibilityChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is Canvas)
            {
                // Compares the overlay's Visibility with the window's own. When they match, for
                // example both Visible, the auto-hide timer restarts. When they differ, for
                // example overlay Hidden while the window is Visible, the dismiss-popup timer is
                // closed.
                if (((System.Windows.Controls.Canvas)sender).Visibility == this.Visibility)
                {
                    // starting auto hide timer again both title bar and dismiss popups
                    TitleBar.Instance.StartAutoTitleBarDismissTimer();
                }
                else
                {
                    TitleBar.Instance.CloseDismissPopupDispatcherTimer();
                }
            }
        }

        /// <summary>
        /// A left-button press anywhere starts a window drag in windowed mode, except on the title
        /// bar's buttons.
        /// </summary>
        private void App_PreviewMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            try
            {

                // A maximized window is not dragged, and title bar buttons are not dispatched from
                // here in that state.
                if (WindowState == WindowState.Maximized)
                {
                    System.Diagnostics.Trace.Write("App is running in maximize mode, will not be dragged.");
                    return;
                }

                // A press whose routed Source is the TitleBar and whose original target is an
                // Image is a title-bar button, and the Image Name picks close, maximize or
                // minimize. The event is marked handled so it goes no further. An image with any
                // other name does nothing.
                if (mouseButtonEventArgs != null && mouseButtonEventArgs.Source != null
                                  && mouseButtonEventArgs.Source is DorreZo.UI.CommonUI.TitleBar
                                  && mouseButtonEventArgs.OriginalSource != null
                                  && mouseButtonEventArgs.OriginalSource is System.Windows.Controls.Image)
                {

                    mouseButtonEventArgs.Handled = true;
                    if (((System.Windows.Controls.Image)mouseButtonEventArgs.OriginalSource).Name == TitleBar.CLOSE)
                    {
                        TitleBar.Instance.Quit_MouseLeftButtonDown(null, null);
                    }
                    else if (((System.Windows.Controls.Image)mouseButtonEventArgs.OriginalSource).Name == TitleBar.MAXIMIZE)
                    {
                        TitleBar.Instance.Maximize_MouseLeftButtonDown(null, null);
                    }
                    else if (((System.Windows.Controls.Image)mouseButtonEventArgs.OriginalSource).Name == TitleBar.MINIMIZE)
                    {
                        TitleBar.Instance.Minimize_MouseLeftButtonDown(null, null);
                    }
                    return;
                }

                // Clicking anywhere else hides the title bar and dismisses any popup before
                // dragging.
                DorreZo.UI.CommonUI.TitleBar.Instance.HideTitleBar();
                BasePopUp.Instance.Dismiss(true);
                // DragMove needs the left button held, so it is called only for left presses.
                // Other buttons just hide the title bar and the popup.
                if (mouseButtonEventArgs.ChangedButton == MouseButton.Left)
                {
                    DragMove();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in App_PreviewMouseDown app :: " + e.Message);
            }
        }

        /// <summary>
        /// Mouse-up counts as user interaction. In windowed mode it ends a drag, so SolveTra videos and
        /// widgets are cleared and the player is told the new size and position.
        /// </summary>
        private void App_PreviewMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            try
            {

                // Counted as interaction in both modes, before the maximized check returns.
                if (PlayerActivity.Instance != null) PlayerActivity.Instance.OnUserInteraction();

                if (WindowState == WindowState.Maximized)
                {
                    System.Diagnostics.Trace.Write("App is running in maximize mode, will not be dragged.");
                    return;
                }

                // dismiss all playing video widgets

                SolveTraWidgetManager.Instance.DismissAllSolveTraWidgetPlaying(true);
                // After a drag, widgets are cleared and the window's new size and top-left corner
                // are passed on, so the player lays out again at the new position.
                if (PlayerActivity.Instance != null) PlayerActivity.Instance.ClearWidgets();

                // Width, Height, Left and Top are cast to int, which truncates; for example, a
                // Width of 1280.6 becomes 1280.
                PlayerActivity.Instance?.UpdateAppWindowSize(new Size((int)this.Width, (int)this.Height),
                                                       (int)this.Left, (int)this.Top);
                // The title bar is shown again after the drag, since App_PreviewMouseDown hid it.
                UI.CommonUI.TitleBar.Instance.ShowTitleBar();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in App_PreviewMouseUp app :: " + e.Message);
            }

        }

        /// <summary>
        /// Kept in a field so that the constructor attaches exactly this delegate to
        /// _resizeTimer.Tick.
        /// </summary>
        EventHandler _resizeEventHandler;

        /// <summary>
        /// This runs once per resize burst. In windowed mode, running SolveTra videos and widgets are
        /// dropped, and the player view is resized to the new window size.
        /// </summary>
        private void App_resizeChangeEnded(object sender, object arg)
        {
            try
            {

                System.Diagnostics.Trace.WriteLine("App_resizeChangeEnded>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> app width: " + this.Width.ToString() + " app height: " + this.Height.ToString());

                // Full-screen sizes are applied elsewhere, so widgets are only cleared here in
                // windowed mode.
                if (!AppEnteredInFullScreenMode)
                {
                    // dismiss all playing video widgets
                    SolveTraWidgetManager.Instance.DismissAllSolveTraWidgetPlaying(true);
                    if (PlayerActivity.Instance != null) PlayerActivity.Instance.ClearWidgets();
                }



                // Disabling the timer makes this handler run once per burst, and IsBeingResized
                // goes false at the same moment.
                _resizeTimer.IsEnabled = false;
                IsBeingResized = false;
                // Only a positive width and height are passed on. NaN fails the comparison too, so
                // an unset size is skipped.
                if (this.Height > 0 && this.Width > 0)
                {
                    // Handle specific case when the size of the app is being changed in the player, in every other case this will be handelled
                    // in player_size_changed
                    if (PlayerActivity.Instance != null && !AppEnteredInFullScreenMode)
                    {
                        // Convert.ToInt32 rounds to the nearest even integer on halves, so 1280.5
                        // becomes 1280 and 1281.5 becomes 1282. The casts used for Left and Top
                        // truncate instead.
                        PlayerApp.Instance.AppWindowSize = new Size(Convert.ToInt32(this.Width), Convert.ToInt32(this.Height));
                        System.Diagnostics.Trace.WriteLine(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> app width: " + this.Width.ToString() + " app height: " + this.Height.ToString());
                        PlayerActivity.Instance.UpdatePlayerViewSize(new Size(Convert.ToInt32(this.Width), Convert.ToInt32(this.Height)), (int)Left, (int)Top);
                    }
                    MakeTitleBarTransparent();
                }
                // Popups are resized on every debounce, in both modes, even when the size check
                // above failed.
                BasePopUp.Instance.UpdatePopupDimens();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in init App root container window :: " + e.Message);
            }

        }

        /// <summary>
        /// Runs for every SizeChanged during a drag or a state change. It only records the size and
        /// restarts the debounce, rather than laying out the player again each time.
        /// </summary>
        private void App_resizeChange(object sender, SizeChangedEventArgs e)
        {
            TitleBar.Instance.HideTitleBar();
            System.Diagnostics.Trace.WriteLine("size is being changed>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> app width: " + this.Width.ToString() + " app height: " + this.Height.ToString());
            e.Handled = true;
            try
            {
                // With a Window as sender, the rendered ActualWidth and ActualHeight are used and
                // stored as PlayerApp's app window size. Otherwise the device resolution is used
                // and PlayerApp is not updated.
                if (sender != null && sender is Window)
                {
                    _resizedWidth = ((FrameworkElement)sender).ActualWidth;
                    _resizedHeight = ((FrameworkElement)sender).ActualHeight;
                    PlayerApp.Instance.AppWindowSize = new Size((int)_resizedWidth, (int)_resizedHeight);
                }
                else
                {
                    var size = Utility.GetDeviceResolution();
                    _resizedWidth = size.Width;
                    _resizedHeight = size.Height;
                }
                IsBeingResized = true;
                // Turning the timer off and then on restarts its 1000 ms countdown. Events 300 ms
                // apart therefore keep postponing it, and App_resizeChangeEnded runs 1000 ms after
                // the last one.
                _resizeTimer.IsEnabled = false;
                _resizeTimer.IsEnabled = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error in resizing the window: " + ex.Message);
            }



        }
        private double _resizedWidth = 0;
        private double _resizedHeight = 0;

        /// <summary>
        /// Last-chance handler for uncaught exceptions. It logs the message and whether the runtime
        /// is terminating, then asks PlayerApp to restart the app.
        /// </summary>
        private void App_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            System.Diagnostics.Trace.WriteLine("App_UnhandledException caught : " + e.Message);
            System.Diagnostics.Trace.WriteLine("Runtime terminating: " + args.IsTerminating.ToString());
            PlayerApp.Instance.RestartApp();
        }

        /// <summary>
        /// First step of start-up for a machine that already has a saved name.
        /// </summary>
        private void CheckNetworkThenServerConnection()
        {
            // With no network, the NoNetwork screen is shown and the player starts 30 seconds
            // later from the saved config, without contacting the server. StartPlayer returns
            // without doing anything if no config was saved.
            if (!NetworkUtils.IsNetworkConnected())
            {
                NavigateFrame(new NoNetwork());
                ScheduleExecuteProcessDispatcherTimer((e, f) =>
                {
                    StopDispatcherTimerIfAny();
                    StartPlayer();
                },
                    30);
            }
            else
            {
                CheckServerConnection();
            }
        }
        /// <summary>
        /// Shows the loading screen, authorizes with PlayerApp.AuthKey two seconds later, and then
        /// moves on to fetching the player config.
        /// </summary>
        public void CheckServerConnection()
        {
            try
            {
                DisplayUI(new AppInitializingWindow());

                // The handler is async, so the surrounding try/catch only covers the scheduling
                // call. Errors raised after the await are not caught by it.
                ScheduleExecuteProcessDispatcherTimer(async (e, f) =>
                {
                    StopDispatcherTimerIfAny();

                    // The reply is handled in a continuation that queues its work on the UI
                    // dispatcher, where WPF controls must be created and navigated.
                    await Service.WcfClient.Instance.AuthorizeDefault(PlayerApp.AuthKey)
                    .ContinueWith(task =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var tokenLocal = task.Result;
                            // A token of zero or below means authorization failed. The
                            // server-not-connected screen is shown, and the config fetch runs 30
                            // seconds later anyway, without authorizing again.
                            if (tokenLocal <= 0)
                            {
                                NavigateFrame(new GarvevioServerNotConnected());
                                ScheduleExecuteProcessDispatcherTimer((g, h) =>
                                {
                                    StopDispatcherTimerIfAny();
                                    CheckPlayerConfigAndStartPlayer();
                                },
                                    30);
                            }
                            else
                            {
                                // A positive token is saved in local preferences, where the later
                                // service-hour and screen-design requests read it.
                                MachineLocalPreferenceManager.Instance.AuthToken = tokenLocal;
                                CheckPlayerConfigAndStartPlayer();
                            }
                        }));
                    });

                },
                    2);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in checking server connection :: " + e.Message);
                LogManager.Instance.Log("Error in checking server connection :: " + e.Message, 1);
            }
        }
        /// <summary>
        /// The same authorization step, for a caller that already holds a player config. It
        /// continues to the media plan instead of fetching the config again.
        /// </summary>
        public void CheckServerConnection(PlayerConfig playerConfig, bool isApploadingScreenDisplay = true)
        {
            try
            {
                DisplayUI(new AppInitializingWindow());
                
                ScheduleExecuteProcessDispatcherTimer(async (e, f) =>
                {
                    StopDispatcherTimerIfAny();

                    await Service.WcfClient.Instance.AuthorizeDefault(PlayerApp.AuthKey)
                    .ContinueWith(task =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var tokenLocal = task.Result;
                            // On failure, the server-not-connected screen is shown and the media
                            // plan is loaded 30 seconds later with the loading screen. On success,
                            // the media plan step is scheduled without showing the loading screen
                            // again, since one is already up.
                            if (tokenLocal <= 0)
                            {
                                NavigateFrame(new GarvevioServerNotConnected());
                                ScheduleExecuteProcessDispatcherTimer((g, h) =>
                                {
                                    StopDispatcherTimerIfAny();
                                    GetMediaPlanWithLoadingWindow(playerConfig);
                                },
                                    30);
                            }
                            else
                            {
                                MachineLocalPreferenceManager.Instance.AuthToken = tokenLocal;
                                GetMediaPlanWithLoadingWindow(playerConfig, false);
                            }
                        }));
                    });

                },
                    2);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in checking server connection :: " + e.Message);
                LogManager.Instance.Log("Error in checking server connection :: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Every step of the start-up sequence shares this one DispatcherTimer and one handler
        /// slot. Scheduling a new step unhooks and stops whatever step was pending, so only the
        /// most recent step will fire. A DispatcherTimer repeats until stopped, so each scheduled
        /// handler calls StopDispatcherTimerIfAny first to make it run once. For example,
        /// timeElapsed = 2 runs the handler 2 seconds after this call.
        /// </summary>
        public void ScheduleExecuteProcessDispatcherTimer(EventHandler eventHandler, long timeElapsed = 30)
        {
            try
            {
                if (_eventHandler != null)
                {
                    _showUIDispatcherTimer.Tick -= _eventHandler;
                    _showUIDispatcherTimer.Stop();
                    _eventHandler = null;
                }
                _eventHandler = eventHandler;
                _showUIDispatcherTimer.Tick += _eventHandler;
                _showUIDispatcherTimer.Interval = TimeSpan.FromSeconds(timeElapsed);
                _showUIDispatcherTimer.Start();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in ScheduleExecuteProcessDispachterTimer :: " + e.Message);
                LogManager.Instance.Log("Error in ScheduleExecuteProcessDispachterTimer :: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Detaches the pending handler before stopping the timer, so a later Start on the same
        /// timer cannot fire it again. Calling it with nothing pending does nothing.
        /// </summary>
        public void StopDispatcherTimerIfAny()
        {
            try
            {
                if (_eventHandler != null)
                {
                    _showUIDispatcherTimer.Tick -= _eventHandler;
                    _showUIDispatcherTimer.Stop();
                    _eventHandler = null;
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in StopDispachterTimerIfAny :: " + e.Message);
                LogManager.Instance.Log("Error in StopDispachterTimerIfAny :: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Fetches the config assigned to this machine name and IP, saves the first one, and moves
        /// on to the machine location.
        /// </summary>
        private void CheckPlayerConfigAndStartPlayer()
        {
            try
            {
                // Cancels whatever step was pending before showing the loading screen and
                // scheduling the fetch two seconds later.
                StopDispatcherTimerIfAny();
                DisplayUI(new AppInitializingWindow());

                ScheduleExecuteProcessDispatcherTimer(async (e, f) =>
                {
                    StopDispatcherTimerIfAny();

                    // If the network has dropped in the meantime, the player starts from the saved
                    // config instead.
                    if (!NetworkUtils.IsNetworkConnected())
                    {
                        StartPlayer();
                        return;
                    }
                    await Service.WcfClient.Instance.GetPlayerConfigsByMachine(MachineUtils.MachineName, NetworkUtils.MachineIP)
                    .ContinueWith(task =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>// when navigating under ContinueWith, navigation is not working
                        {
                            List<object> result = task.Result;
                            // A null reply, or an empty config list further down, sends the
                            // machine back to the login screen.
                            if (result == null)
                            {
                                NavigateFrame(new LoginContainer());
                            }
                            else
                            {
                                var returnedConfigs = Utility.DeserializeObject<List<PlayerConfig>>(result);
                                if (returnedConfigs != null && returnedConfigs.Count > 0)
                                {
                                    // Only the first config is used. It is written to the
                                    // player-config file, which StartPlayer and the key handlers
                                    // read later.
                                    FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, returnedConfigs.ElementAt(0), false);
                                    GetMachineLocation(returnedConfigs.ElementAt(0));
                                }
                                else
                                {
                                    NavigateFrame(new LoginContainer());
                                }
                            }
                        }));
                    });
                },
                    2);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in CheckPlayerConfigAndStartPlayer :: " + e.Message);
                LogManager.Instance.Log("Error in CheckPlayerConfigAndStartPlayer :: " + e.Message, 1);
            }
        }
        /// <summary>
        /// Shows the loading screen unless told not to. Two seconds later it starts the chain at
        /// the machine location step.
        /// </summary>
        public void GetMediaPlanWithLoadingWindow(PlayerConfig playerConfig, bool isApploadingScreenDisplay = true, bool isChannelChange = false)
        {
            try
            {
                StopDispatcherTimerIfAny();
                if (isApploadingScreenDisplay)
                    DisplayUI(new AppInitializingWindow());
                ScheduleExecuteProcessDispatcherTimer((e, f) => {
                    StopDispatcherTimerIfAny();
                    GetMachineLocation(playerConfig, isChannelChange);
                },
                    2);
            }
            catch (Exception e)
            {
                Trace.WriteLine("GetMediaPlanWithLoadingWindow:: Error in GetMediaPlanWithLoadingWindow:: " + e.Message);
                LogManager.Instance.Log("GetMediaPlanWithLoadingWindow:: Error in GetMediaPlanWithLoadingWindow:: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Starts from the saved config, without a channel change.
        /// </summary>
        private void StartPlayer(bool isScreenSaverDetectedAtAppStartUp)
        {
            StartPlayer(null, false, isScreenSaverDetectedAtAppStartUp);
        }
        /// <summary>
        /// Shared entry point for starting playback. A null playerConfig is replaced by the saved
        /// config; with none saved, it returns without changing the screen.
        /// </summary>
        public void StartPlayer(PlayerConfig playerConfig = null, bool isChannelChange = false, bool isScreenSaverDetectedAtAppStartUp = true)
        {
            try
            {
                if (playerConfig == null)
                    playerConfig = FileUtils.Instance.GetPlayerConfig();
                if (playerConfig == null)
                {
                    return;
                }

                // Routine services and the key subscription start before either branch, so both
                // the screen-saver path and the direct path have them. Passing true attaches the
                // KeyUp handler whatever screen is showing.
                RoutineServicesManager.Instance.StartRoutineServices();

                SubscribeKeyboardKeyReceived(true);

                // With screen-saver mode on, the screen-saver process decides what is shown.
                // Otherwise the player opens after one second and the screen-saver manager is
                // disposed.
                if (playerConfig.IsScreenSaverModeOn)
                {
                    ExecuteScreenSaverProcess("SCREENSAVER_SETTING_CHANGED", playerConfig, true);
                }
                else
                {
                    StartPlayerJustInOneSec(true, isChannelChange);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in StartPlayer :: " + e.Message);
                LogManager.Instance.Log("Error in StartPlayer :: " + e.Message, 1);
            }
        }
        /// <summary>
        /// Same start, but without the screen-saver check and keeping the screen-saver manager
        /// alive. ExecuteScreenSaverProcess calls this after disposing the manager itself.
        /// </summary>
        public void StartPlayerWithoutScreenSaverCheck()
        {
            RoutineServicesManager.Instance.StartRoutineServices();
            SubscribeKeyboardKeyReceived(true);
            StartPlayerJustInOneSec(false, false);
        }

        /// <summary>
        /// Opens the player one second later through the shared timer, so it replaces any other
        /// pending start-up step.
        /// </summary>
        public void StartPlayerJustInOneSec(bool isScreenSaverTimerToBeDisposed = true, bool isChannelChange = false)
        {
            ScheduleExecuteProcessDispatcherTimer((e, f) =>
            {
                try
                {
                    // Popups and, when asked, the screen-saver manager are cleared before the new
                    // PlayerActivity is built. On a channel change the PlayerActivity is
                    // constructed with true.
                    BasePopUp.Instance.Dismiss();
                    if (isScreenSaverTimerToBeDisposed)
                        ScreenSaverManager.Instance.Dispose();

                    StopDispatcherTimerIfAny();
                    if (isChannelChange)
                        NavigateFrame(new PlayerActivity(true));
                    else
                        NavigateFrame(new PlayerActivity());
                    Trace.WriteLine("timer_Tick::ScreenSaver, Setp 4");
                    LogManager.Instance.Log("timer_Tick::ScreenSaver, Setp 4", 1);

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error in ScheduleExecuteProcessDispachterTimer :: " + ex.Message);
                    LogManager.Instance.Log("Error in ScheduleExecuteProcessDispachterTimer :: " + ex.Message, 1);
                }
            },
                   1);
        }

        /// <summary>
        /// This uses the same shared timer slot as ScheduleExecuteProcessDispatcherTimer, so the
        /// two cancel each other.
        /// </summary>
        private void ScheduleShowUIDispatcherTimer(UserControl userControl, long timeElapsed = 30)
        {
            try
            {
                if (_eventHandler != null)
                {
                    _showUIDispatcherTimer.Tick -= _eventHandler;
                    _showUIDispatcherTimer.Stop();
                    _eventHandler = null;
                }
                // The tick calls the four-argument DisplayUI, which stops the timer first so the
                // control is shown only once.
                _eventHandler = (sender, e) => DisplayUI(sender, e, userControl);
                _showUIDispatcherTimer.Tick += _eventHandler;
                _showUIDispatcherTimer.Interval = TimeSpan.FromSeconds(timeElapsed);
                _showUIDispatcherTimer.Start();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in ScheduleShowUIDispachterTimer :: " + e.Message);
                LogManager.Instance.Log("Error in ScheduleShowUIDispachterTimer :: " + e.Message, 1);
            }

        }

        /// <summary>
        /// Stops the shared timer and then queues the navigation, so a timer tick shows the control
        /// one time only.
        /// </summary>
        private void DisplayUI(object sender, object obj, UserControl userControl, bool shouldCheckFurtherProcessNow = false)
        {
            StopDispatcherTimerIfAny();
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { NavigateFrame(userControl); }));
        }
        /// <summary>
        /// Queues the navigation on the dispatcher instead of running it now, so the screen changes
        /// after the current handler returns. In CheckServerConnection, for example, the loading
        /// screen appears before the two-second timer fires.
        /// </summary>
        private void DisplayUI(UserControl userControl)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => { NavigateFrame(userControl); }));
        }

        /// <summary>
        /// Replaces the one screen held in RootContainer and records it as both the current and the
        /// last screen.
        /// </summary>
        public void NavigateFrame(UserControl userControl)
        {
            try
            {
                // These message screens are sized to the full device resolution, even when the
                // window was in windowed mode.
                if (userControl is GarvevioServerNotConnected || userControl is DownloadingContent || userControl is DRMErrorScreen
                    || userControl is NoNetwork || userControl is NoValidContent || userControl is OutOfServiceHour)
                {
                    var size = Utility.GetDeviceResolution();
                    this.Width = size.Width;
                    this.Height = size.Height;
                }

                // An outgoing player or login screen is disposed before it leaves the tree. Other
                // screen types are just removed.
                if (_lastFrame != null && _lastFrame is PlayerActivity)
                {
                    ((_lastFrame as PlayerActivity)).Dispose();
                }

                if (_lastFrame != null && _lastFrame is LoginContainer)
                {
                    ((_lastFrame as LoginContainer)).Dispose();
                }

                _childUserControl = userControl;
                // Called after _childUserControl is set, so the KeyUp handler gets attached when
                // the new screen is a LoginContainer or PlayerActivity. Nothing here detaches it
                // for later screens.
                SubscribeKeyboardKeyReceived();
                // The grid holds one child here: the first child is swapped for the new control,
                // or the new control is added to an empty grid.
                if (RootContainer.Children.Count > 0)
                {
                    RootContainer.Children.RemoveAt(0);
                    RootContainer.Children.Add(userControl);
                }
                else
                {
                    RootContainer.Children.Add(userControl);
                }
                _lastFrame = userControl;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in NavigateFrame :: " + e.Message);
                LogManager.Instance.Log("Error in NavigateFrame :: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Stored in PopupControl so that the Left, Right and Return keys reach the quit popup.
        /// </summary>
        public void DisplayQuitAppScreen()
        {
            PopupControl = new DorreZo.UI.QuitApp();
            BasePopUp.Instance.DisplayPopup(PopupControl);

        }



        private void MakeTitleBarTransparent()
        {
        }

        /// <summary>
        /// Fetches the machine location by machine name and IP. A found location is saved and leads
        /// to its service hours. A null reply skips service hours and goes straight to the media
        /// plan.
        /// </summary>
        private async void GetMachineLocation(PlayerConfig playerConfig, bool isChannelChange = false)
        {
            await Service.WcfClient.Instance.GetMachineLocation(MachineLocalPreferenceManager.Instance.MachineName, NetworkUtils.MachineIP)
             .ContinueWith(task =>
             {
                 Application.Current.Dispatcher.BeginInvoke(new Action(() =>// when navigating under ContinueWith, navigation is not working
                 {
                     MachineLocation returnedData = Utility.DeserializeObject<MachineLocation>(task.Result);
                     if (returnedData != null)
                     {
                         FileUtils.Instance.WriteFile(FileUtils.FILENAME_MACHINE_LOCATION, returnedData, false);
                         GetLocationServiceHours(returnedData.LocationID, playerConfig, isChannelChange);
                     }
                     else
                     {
                         GetMediaPlan(playerConfig, isChannelChange);
                     }
                 }));
             });
        }

        /// <summary>
        /// Fetches the service hours for the location, using the saved token. The media plan is
        /// requested whether or not hours came back; null hours turn off the service-hour rule
        /// there.
        /// </summary>
        private async void GetLocationServiceHours(int locationID, PlayerConfig playerConfig, bool isChannelChange = false)
        {
            await Service.WcfClient.Instance.GetLocationServiceHour(MachineLocalPreferenceManager.Instance.AuthToken, locationID)
             .ContinueWith(task =>
             {
                 Application.Current.Dispatcher.BeginInvoke(new Action(() =>// when navigating under ContinueWith, navigation is not working
                 {
                     LocationServiceHours returnedData = Utility.DeserializeObject<LocationServiceHours>(task.Result);
                     if (returnedData != null)
                     {
                         FileUtils.Instance.WriteFile(FileUtils.FILENAME_LOCATION_SERVICE_HOUR, returnedData, false);
                     }
                     GetMediaPlan(playerConfig, returnedData, isChannelChange);
                 }));
             });


        }
        /// <summary>
        /// Lets callers without service hours still pass isChannelChange by position.
        /// </summary>
        private void GetMediaPlan(PlayerConfig playerConfig, bool isChannelChange = false)
        {
            GetMediaPlan(playerConfig, null, isChannelChange);
        }
        /// <summary>
        /// Fetches the channel's media plan and keeps the playable items. Missing or mismatched
        /// files are queued for download. It then saves the plan, starts the player, and loads
        /// screen designs.
        /// </summary>
        private async void GetMediaPlan(PlayerConfig playerConfig, LocationServiceHours serviceHours = null, bool isChannelChange = false)
        {
            await Service.WcfClient.Instance.MediaPlanByChannelIdMachineGet(playerConfig.ChannelId,
                playerConfig.MachineApplicationId)
                .ContinueWith(task =>
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            List<MediaInfo> returnedMediaInfos = Utility.DeserializeObject<List<MediaInfo>>(task.Result);
                            // With no plan in the reply, the player starts from whatever is
                            // already saved.
                            if (returnedMediaInfos == null)
                            {
                                StartPlayer(playerConfig, isChannelChange);
                            }
                            else
                            {
                                List<MediaInfo> mediaInfos = new List<MediaInfo>();
                                foreach (var item in returnedMediaInfos)
                                {
                                    if (item != null)
                                    {
                                        // PDF, ISM, DRM, DB_DRM and YOUTUBE items are left out of
                                        // the saved plan.
                                        if (item.GetMediaType() != MediaInfo.MediaType.PDF
                                            && item.GetMediaType() != MediaInfo.MediaType.ISM
                                            && item.GetMediaType() != MediaInfo.MediaType.DRM
                                            && item.GetMediaType() != MediaInfo.MediaType.DB_DRM
                                            && item.GetMediaType() != MediaInfo.MediaType.YOUTUBE)
                                        {
                                            // if URL
                                            if (!(!item.IsLink() 
                                                && item.GetMediaType() != MediaInfo.MediaType.ISM
                                                && item.GetMediaType() != MediaInfo.MediaType.DRM
                                                && item.GetMediaType() != MediaInfo.MediaType.DB_DRM
                                                && item.GetMediaType() != MediaInfo.MediaType.DB_BROADCAST)
                                                || item.GetMediaType() == MediaInfo.MediaType.YOUTUBE
                                                )
                                            {
                                                // Inside this branch, the condition holds only for
                                                // links and DB_BROADCAST items. They are marked as
                                                // present locally because there is no file to
                                                // download.
                                                item.IsExistsLocal = true;
                                            }

                                            // Every remaining item starts out included, and the
                                            // service-hour rule below can drop it.
                                            bool addThis = true;

                                            if(serviceHours != null)
                                            {
                                                // When service hours are known, the time is now
                                                // within them, and the config does not allow
                                                // downloads during service hours, the item is left
                                                // out of the saved plan entirely.
                                                if(DateUtils.IsWithinServiceHours(serviceHours) && (playerConfig != null && !(playerConfig.IsDownloadInServiceHours)))
                                                addThis = false;
                                            }

                                            if (addThis)
                                            {
                                                // Items that exist on the server and are real local
                                                // files are checked on disk. Links and the excluded
                                                // types go straight into the plan.
                                                if (item != null && item.IsExistsOnServer && !item.IsLink()
                                                    && item.GetMediaType() != MediaInfo.MediaType.ISM
                                                    && item.GetMediaType() != MediaInfo.MediaType.DRM
                                                    && item.GetMediaType() != MediaInfo.MediaType.DB_DRM
                                                    && item.GetMediaType() != MediaInfo.MediaType.DB_BROADCAST)
                                                {
                                                    FileInfo mediaFile = null;
                                                    try
                                                    {
                                                        // The file name is joined to the media folder and
                                                        // resolved with GetFullPath, which collapses "..",
                                                        // so IsInsideDirectory checks the final location. A
                                                        // name that resolves outside the folder is logged,
                                                        // and the item is left out of both the plan and the
                                                        // download queue.
                                                        string mediaPath = Path.GetFullPath(FileUtils.Instance.MediaDirectory.FullName + "\\" + item.FileName);
                                                        if (!IsInsideDirectory(mediaPath, FileUtils.Instance.MediaDirectory))
                                                        {
                                                            Trace.WriteLine("Media file name points outside the media folder: " + item.FileName);
                                                            LogManager.Instance.Log("Media file name points outside the media folder: " + item.FileName, 1);
                                                            continue;
                                                        }
                                                        mediaFile = new FileInfo(mediaPath);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        // If building the path or the FileInfo fails,
                                                        // mediaFile stays null. The item is then treated as
                                                        // missing: it is queued for download and still added
                                                        // to the plan.
                                                        Trace.WriteLine("Error in getting media fileinfo:" + e.Message);
                                                        LogManager.Instance.Log("Error in getting media fileinfo:" + e.Message, 1);
                                                    }
                                                    if (mediaFile != null && mediaFile.Exists)
                                                    {
                                                        // A file whose byte length equals FileSize is taken
                                                        // as complete; for example, 5242880 bytes against a
                                                        // FileSize of 5242880. It is marked local and added
                                                        // to the plan without being queued.
                                                        if (mediaFile.Length == item.FileSize)
                                                        {
                                                            if (!item.IsExistsLocal)
                                                            {
                                                                item.IsExistsLocal = true;
                                                            }
                                                            mediaInfos.Add(item);
                                                            continue;
                                                        }
                                                        // A size mismatch marks the item as not local and
                                                        // deletes the file. A failed delete is only logged,
                                                        // and the item is queued either way.
                                                        item.IsExistsLocal = false;
                                                        // delete invalid file;
                                                        try
                                                        {
                                                            System.IO.File.Delete(mediaFile.FullName);
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            Trace.WriteLine("Service::GetMediaPlan::Error in deleting media file:: " + e.Message);
                                                            LogManager.Instance.Log("GetMediaPlan::Error in deleting media file:: " + e.Message, 1);
                                                        }

                                                        // The Contains check keeps one queue entry per item,
                                                        // as the queue's equality judges it, so handling the
                                                        // same plan again does not queue the item twice.
                                                        if (!(PlayerApp.Instance.MediaToBeDownloaded.Contains(item)))
                                                            PlayerApp.Instance.MediaToBeDownloaded.Enqueue(item);
                                                    }
                                                    else
                                                    {
                                                        if (!(PlayerApp.Instance.MediaToBeDownloaded.Contains(item)))
                                                            PlayerApp.Instance.MediaToBeDownloaded.Enqueue(item);
                                                    }
                                                    // adding item in the playlist
                                                    mediaInfos.Add(item);
                                                }
                                                else
                                                {
                                                    mediaInfos.Add(item);
                                                }
                                            }

                                        }
                                    }
                                }

                                // The filtered plan is written before the download service and the
                                // player start, so both read the new list.
                                FileUtils.Instance.WriteFile(FileUtils.FILENAME_MEDIA_PLAN, mediaInfos, false);
                                // The download service starts only when something is queued.
                                if (PlayerApp.Instance.MediaToBeDownloaded.Count > 0)
                                    MediaDownloadService.Instance.StartService();
                                StartPlayer(playerConfig, isChannelChange);

                            }
                            // Screen designs load after the media plan is handled, whether the
                            // reply was null or not. An exception above skips this call.
                            GetScreenDesigns(playerConfig);
                        }
                        catch (Exception e)
                        {
                            System.Diagnostics.Trace.WriteLine("Error in MediaPlanByChannelIdMachineGet :: " + e.Message);
                            LogManager.Instance.Log("Error in MediaPlanByChannelIdMachineGet :: " + e.Message, 1);
                        }
                    }));
                });
        }

        /// <summary>
        /// Appends exactly one separator to the folder's full path before the prefix test. Thus
        /// C:\Data\Media\a.mp4 matches the folder C:\Data\Media, but the sibling
        /// C:\Data\Media2\a.mp4 does not. The test ignores case, as Windows paths do.
        /// </summary>
        private static bool IsInsideDirectory(string path, DirectoryInfo directory)
        {
            string basePath = Path.GetFullPath(directory.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fetches the channel's screen designs and hands SolveTra widgets to their manager. The
        /// rest are stored as PlayerApp.ScreenDesigns, and the player is asked to redraw its
        /// widgets.
        /// </summary>
        private async void GetScreenDesigns(PlayerConfig playerConfig)
        {
            await Service.WcfClient.Instance.GetScreenDesignByChannel(MachineLocalPreferenceManager.Instance.AuthToken,
                playerConfig.ChannelId)
                .ContinueWith(task =>
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // A null reply leaves the current designs and SolveTra settings as
                            // they are.
                            if (task.Result == null) return;
                            Random random = new Random();
                            int upper = 10000;
                            int lower = 1;
                            int numberOfSolveTra = 0;
                            List<ScreenDesign> screenDesigns = new List<ScreenDesign>();
                            List<ScreenDesign> returnedScreenDesigns = Utility.DeserializeObject<List<ScreenDesign>>(task.Result);

                            foreach (var item in returnedScreenDesigns)
                            {
                                // Designs without a widget type, and global channel or NRK channel
                                // widgets, are not kept. The type is compared in lower case.
                                if (item.WidgetTypeID == null || item.WidgetTypeID.ToLower().Equals(ScreenDesign.WIDGET_TYPE_ID_GLOBAL_CHANNEL)) continue;
                                else if (item.WidgetTypeID.ToLower().Equals(ScreenDesign.WIDGET_TYPE_ID_NRK_CHANNEL)) continue;
                                else if (item.WidgetTypeID.ToLower().Equals(ScreenDesign.WIDGET_TYPE_ID_SOLVETRA))
                                {
                                    // A SolveTra design is counted only when its settings could be
                                    // built, and its media plan is requested right away.
                                    var solvetraSetting = SolveTraWidgetManager.Instance.ConfigureSolveTraWidgetSetting(item, playerConfig);

                                    if (solvetraSetting != null)
                                    {
                                        numberOfSolveTra++;
                                        SolveTraWidgetManager.Instance.GetSolveTraMediaPlan(solvetraSetting);
                                    }
                                }
                                else
                                {
                                    // Other widgets get their own ID as container ID, and a
                                    // sub-container ID made of "wt_", the widget type and a random
                                    // number. The bounds narrow by 10 for each such design: the
                                    // first draws from 11 to 9989, the second from 21 to 9979.
                                    item.ContainerID = item.ID;
                                    item.SubContainerID = "wt_" + item.WidgetTypeID + random.Next(lower=lower+10, upper=upper-10).ToString();
                                    screenDesigns.Add(item);
                                }
                            }

                            // With no SolveTra widget in the new layout, the old SolveTra settings are
                            // cleared so none are left over from a previous channel.
                            if (numberOfSolveTra == 0)
                            {
                                SolveTraWidgetManager.Instance.SolveTraPlayersSettings.Clear();
                            }
                            // Clearing and then adding replaces the contents in place, so holders
                            // of the same list object see the new designs.
                            PlayerApp.Instance.ScreenDesigns.Clear();
                            PlayerApp.Instance.ScreenDesigns.AddRange(screenDesigns);
                            if (PlayerActivity.Instance != null)
                            {

                                // This code already runs on the UI dispatcher, so Invoke runs the
                                // refresh straight away.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {                                    
                                    PlayerActivity.Instance.RefreshWidgets();
                                }));
                            }
                        }
                        catch (Exception e)
                        {
                            System.Diagnostics.Trace.WriteLine("Error in GetScreenDesignByChannel :: " + e.Message);
                            LogManager.Instance.Log("Error in GetScreenDesignByChannel :: " + e.Message, 1);
                        }
                    }));
                });
        }

        /// <summary>
        /// Applies a screen-saver status using the given config or, failing that, the saved one.
        /// With no config at all it does nothing.
        /// </summary>
        public void ExecuteScreenSaverProcess(string status, PlayerConfig playerConfig, bool isScreenSaverDetectedAtAppStartUp = false)
        {
            try
            {
                if (playerConfig == null)
                {
                    playerConfig = FileUtils.Instance.GetPlayerConfig();
                }

                if (playerConfig == null)
                {
                    return;
                }
                if (playerConfig.IsScreenSaverModeOn)
                {
                    // A login screen still showing is removed from the grid directly rather than
                    // through NavigateFrame. It is therefore not disposed, and _lastFrame still
                    // points to it.
                    if (_childUserControl != null && _childUserControl is LoginContainer && Instance.RootAppContainer.Children.Count > 0)
                    {
                        Instance.RootAppContainer.Children.Remove(_childUserControl);
                        _childUserControl = null;
                    }

                    // OFF tears the screen saver down only if it had started. CHANGED and CANCELED
                    // show a loading screen built with true. Any other status changes nothing.
                    switch (status)
                    {

                        case "SCREENSAVER_SETTING_OFF":
                            if (ScreenSaverManager.Instance.IsStarted)
                            {
                                BasePopUp.Instance.Dismiss();
                                ScreenSaverManager.Instance.Dispose();
                            }
                            break;
                        case "SCREENSAVER_SETTING_CHANGED":
                        case "SCREENSAVER_SETTING_CANCELED":

                            NavigateFrame(new AppInitializingWindow(true));
                            break;
                    }

                }
                else
                {
                    // With screen-saver mode off, the manager is disposed and the player starts at
                    // once, without checking again.
                    ScreenSaverManager.Instance.Dispose();
                    StartPlayerWithoutScreenSaverCheck();

                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in ExecuteScreenSaverProcess :: " + e.Message);
                LogManager.Instance.Log("Error in ExecuteScreenSaverProcess :: " + e.Message, 1);
            }
        }

        /// <summary>
        /// The -= before the += keeps a single subscription however often this runs; two calls
        /// still leave one handler. Without the flag, it subscribes only when the current screen is
        /// a login or player screen.
        /// </summary>
        public void SubscribeKeyboardKeyReceived(bool isKeysSubscribeWithoutCheckChildUserControl = false)
        {
            if (isKeysSubscribeWithoutCheckChildUserControl || (_childUserControl != null && (_childUserControl is LoginContainer || _childUserControl is PlayerActivity)))
            {
                KeyUp -= KeyboardKeyReceived;
                KeyUp += KeyboardKeyReceived;
            }
        }

        /// <summary>
        /// Feeds a key straight into HandleKey with interaction reported. It skips the login filter
        /// and the repeat check that KeyUp events go through.
        /// </summary>
        public void KeyboardKeyReceived(Key key)
        {
            if (PlayerActivity.Instance != null) PlayerActivity.Instance.OnUserInteraction();
            HandleKey(key);
        }

        /// <summary>
        /// KeyUp handler: logs the key, reports interaction, applies the login and repeat filters,
        /// then passes the key to HandleKey.
        /// </summary>
        private void KeyboardKeyReceived(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Key Event:" + e.Key.ToString());
                LogManager.Instance.Log("Key Event:" + e.Key.ToString(), 1);
                
                if (PlayerActivity.Instance != null) PlayerActivity.Instance.OnUserInteraction();
                System.Windows.Input.Key keyPressed = e.Key;

                // On the login screen, keys other than Return and Escape are dropped here.
                if (_childUserControl != null && _childUserControl is LoginContainer)
                {
                    // here only escape and enter key are allowed
                    if (keyPressed != Key.Return && keyPressed != Key.Escape)
                    {
                        System.Diagnostics.Trace.WriteLine("Key Event on LoginContainer: " + e.Key.ToString());
                        return;
                    }


                }

                if (Instance.CurrentKeyPressed == keyPressed                     
                    && Instance.CurrentKeyPressed != Key.Return
                    && Instance.CurrentKeyPressed != Key.Escape
                    && Instance.CurrentKeyPressed != Key.F
                    && Instance.CurrentKeyPressed != Key.W
                    && Instance.CurrentKeyPressed != Key.Up
                    && Instance.CurrentKeyPressed != Key.Down)
                {
                    System.Diagnostics.Trace.WriteLine("ss:????????????????????????????? " + e.Key.ToString());
                    return; // return, particular button is already held.
                }
               
                HandleKey(e.Key);

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error in ExecuteScreenSaverProcess :: " + ex.Message);
                LogManager.Instance.Log("Error in ExecuteScreenSaverProcess :: " + ex.Message, 1);
            }

        }

        /// <summary>
        /// Central key dispatcher. While the screen saver runs, every key is ignored; otherwise the
        /// current popup and screen decide what each key does.
        /// </summary>
        private void HandleKey(Key keyPressed)
        {
            if (ScreenSaverManager.Instance.IsStarted) return;

            // On the screen-saver countdown, whether shown as a popup or as the main screen, only
            // keys that Utility allows get through. Each such key stops the countdown before it is
            // handled.
            if (PopupControl != null && PopupControl is AppInitializingWindow)
            {
                if (!(Utility.IsThisKeyAllowedOnScreenSaverCountScreen(keyPressed)))
                {
                    System.Diagnostics.Trace.WriteLine("The pressed key is not registed for the application: " + keyPressed.ToString());
                    LogManager.Instance.Log("The pressed key is not registed for the application: " + keyPressed.ToString(), 1);
                    return;


                }
                ((AppInitializingWindow)PopupControl).CloseScreenSaverCounterTimer();

            }
            else if (_childUserControl != null && _childUserControl is AppInitializingWindow)
            {
                if (!(Utility.IsThisKeyAllowedOnScreenSaverCountScreen(keyPressed)))
                {
                    System.Diagnostics.Trace.WriteLine("The pressed key is not registed for the application: " + keyPressed.ToString());
                    LogManager.Instance.Log("The pressed key is not registed for the application: " + keyPressed.ToString(), 1);
                    return;


                }
                ((AppInitializingWindow)_childUserControl).CloseScreenSaverCounterTimer();
            }
            // Recorded before the switch, including for keys that do nothing, so any other key
            // lifts the repeat block on the previous one.
            Instance.CurrentKeyPressed = keyPressed;
            switch (keyPressed)
            {
                // 0 or O: in the screen-saver popup it sets a zero timeout. Otherwise it closes
                // any popup, clears the widget's CurrentScreenDesignsByPB, and returns to the
                // login screen.
                case Key.D0:
                case Key.O:
                case Key.NumPad0:
                    if (PopupControl != null)
                    {
                        var screenSaver = PopupControl as UI.Feature.ScreenSaver;
                        if (screenSaver != null)
                        {
                            ((UI.Feature.ScreenSaver)PopupControl).UpdateScreenSaverTimeoutTime(0);
                        }
                        else
                        {
                            BasePopUp.Instance.JustDismiss();
                            PopupControl = null;
                            if (UI.Player.Widget.Instance.CurrentScreenDesignsByPB != null)
                            {
                                UI.Player.Widget.Instance.CurrentScreenDesignsByPB = null;
                            }
                            
                            NavigateFrame(new LoginContainer());
                        }
                    }
                    else
                    {
                        if (UI.Player.Widget.Instance.CurrentScreenDesignsByPB != null)
                        {
                            UI.Player.Widget.Instance.CurrentScreenDesignsByPB = null;
                        }
                        NavigateFrame(new LoginContainer());
                    }

                    // After 0 or O, the window is forced into borderless full screen if it was not
                    // maximized.
                    if (WindowState != WindowState.Maximized)
                    {
                        WindowState = System.Windows.WindowState.Maximized;
                        WindowStyle = System.Windows.WindowStyle.None;
                        ResizeMode = System.Windows.ResizeMode.NoResize;
                        AppEnteredInFullScreenMode = true;
                    }
                 
                 

                    break;
                // Digit keys act on the open popup. The screen saver gets ten times the digit as
                // its timeout, so 4 sets 40. Monitor gets the digit as the monitor number, and
                // Quarter gets it for 1 to 5. With none of those open, 1 opens player info, 3
                // opens media plan info, and other digits do nothing.
                case Key.D1:
                case Key.NumPad1:

                    if (PopupControl != null && PopupControl is UI.Feature.ScreenSaver)
                    {
                        ((UI.Feature.ScreenSaver)PopupControl).UpdateScreenSaverTimeoutTime(10);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Monitor)
                    {
                        ((DorreZo.UI.Feature.Monitor)PopupControl).SetMonitor(1);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Quarter)
                    {
                        ((DorreZo.UI.Feature.Quarter)PopupControl).SetQuarter(1);
                    }
                    else
                    {
                        PopupControl = new PlayerInfo();
                        BasePopUp.Instance.DisplayPopup(PopupControl);
                    }

                    break;
                case Key.D2:
                case Key.NumPad2:
                    if (PopupControl != null && PopupControl is UI.Feature.ScreenSaver)
                    {
                        ((UI.Feature.ScreenSaver)PopupControl).UpdateScreenSaverTimeoutTime(20);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Monitor)
                    {
                        ((DorreZo.UI.Feature.Monitor)PopupControl).SetMonitor(2);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Quarter)
                    {
                        ((DorreZo.UI.Feature.Quarter)PopupControl).SetQuarter(2);
                    }
                    break;
                case Key.D3:
                case Key.NumPad3:

                    if (PopupControl != null && PopupControl is UI.Feature.ScreenSaver)
                    {
                        ((UI.Feature.ScreenSaver)PopupControl).UpdateScreenSaverTimeoutTime(30);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Monitor)
                    {
                        ((DorreZo.UI.Feature.Monitor)PopupControl).SetMonitor(3);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Quarter)
                    {
                        ((DorreZo.UI.Feature.Quarter)PopupControl).SetQuarter(3);
                    }
                    else
                    {
                        PopupControl = new MediaPlanInfo();
                        BasePopUp.Instance.DisplayPopup(PopupControl);
                    }

                    break;
                case Key.D4:
                case Key.NumPad4:

                    if (PopupControl != null && PopupControl is UI.Feature.ScreenSaver)
                    {
                        ((UI.Feature.ScreenSaver)PopupControl).UpdateScreenSaverTimeoutTime(40);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Monitor)
                    {
                        ((DorreZo.UI.Feature.Monitor)PopupControl).SetMonitor(4);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Quarter)
                    {
                        ((DorreZo.UI.Feature.Quarter)PopupControl).SetQuarter(4);
                    }
                    break;
                case Key.D5:
                case Key.NumPad5:

                    if (PopupControl != null && PopupControl is UI.Feature.ScreenSaver)
                    {
                        ((UI.Feature.ScreenSaver)PopupControl).UpdateScreenSaverTimeoutTime(50);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Monitor)
                    {
                        ((DorreZo.UI.Feature.Monitor)PopupControl).SetMonitor(5);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Quarter)
                    {
                        ((DorreZo.UI.Feature.Quarter)PopupControl).SetQuarter(5);
                    }
                    break;
                case Key.D6:
                case Key.NumPad6:

                    if (PopupControl != null && PopupControl is UI.Feature.ScreenSaver)
                    {
                        ((UI.Feature.ScreenSaver)PopupControl).UpdateScreenSaverTimeoutTime(60);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Monitor)
                    {
                        ((DorreZo.UI.Feature.Monitor)PopupControl).SetMonitor(6);
                    }

                    break;
                case Key.D7:
                case Key.NumPad7:

                    if (PopupControl != null && PopupControl is UI.Feature.ScreenSaver)
                    {
                        ((UI.Feature.ScreenSaver)PopupControl).UpdateScreenSaverTimeoutTime(70);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Monitor)
                    {
                        ((DorreZo.UI.Feature.Monitor)PopupControl).SetMonitor(7);
                    }
                    break;
                case Key.D8:
                case Key.NumPad8:

                    if (PopupControl != null && PopupControl is UI.Feature.ScreenSaver)
                    {
                        ((UI.Feature.ScreenSaver)PopupControl).UpdateScreenSaverTimeoutTime(80);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Monitor)
                    {
                        ((DorreZo.UI.Feature.Monitor)PopupControl).SetMonitor(8);
                    }
                    break;
                case Key.D9:
                case Key.NumPad9:

                    if (PopupControl != null && PopupControl is UI.Feature.ScreenSaver)
                    {
                        ((UI.Feature.ScreenSaver)PopupControl).UpdateScreenSaverTimeoutTime(90);
                    }
                    else if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Monitor)
                    {
                        ((DorreZo.UI.Feature.Monitor)PopupControl).SetMonitor(9);
                    }
                    break;
                // A passes 10 to SetMonitor in the Monitor popup. Outside that popup it does
                // nothing.
                case Key.A:
                    //all screens
                    if (PopupControl != null && PopupControl is DorreZo.UI.Feature.Monitor)
                    {
                        ((DorreZo.UI.Feature.Monitor)PopupControl).SetMonitor(10);
                    }

                    break;

                // C, I, H, M and Q each open their own popup, replacing PopupControl whatever was
                // open.
                case Key.C:
                    PopupControl = new ChannelSelection();
                    BasePopUp.Instance.DisplayPopup(PopupControl);
                    break;

                case Key.I:
                    PopupControl = new InfoScreen();
                    BasePopUp.Instance.DisplayPopup(PopupControl);
                    break;

                case Key.H:
                    PopupControl = new Help();
                    BasePopUp.Instance.DisplayPopup(PopupControl);
                    break;

                case Key.M:
                    PopupControl = new Monitor();
                    BasePopUp.Instance.DisplayPopup(PopupControl);
                    break;
                
                case Key.Q:
                    PopupControl = new Quarter();
                    BasePopUp.Instance.DisplayPopup(PopupControl);
                    break;

                case Key.S:

                    //only if channeltype is for pc

                    if (!PlayerApp.Instance.IsChannelTouchType())
                    {
                        // The popup is subscribed to this window as its IScreenSaver before it is
                        // displayed.
                        PopupControl = new UI.Feature.ScreenSaver();
                        ((UI.Feature.ScreenSaver)(PopupControl)).SubscribeScreenSaver(this);
                        BasePopUp.Instance.DisplayPopup(PopupControl);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Channel type is touch, cannot turn on/off screen saver");
                        // On a touch channel, CurrentKeyPressed is reset to None so that a second
                        // S press is not dropped by the repeat check.
                        Instance.CurrentKeyPressed = System.Windows.Input.Key.None;
                    }
                    break;
                // F and W toggle between full screen and a resizable window. With the player open,
                // switching to full screen first drops SolveTra videos and widgets. It then maximizes
                // on the current display when AutoDisplayOn2 is set, or spans the total working
                // area otherwise. With no saved config the state stays unchanged.
                case Key.F:
                case Key.W:
                    UI.CommonUI.TitleBar.Instance.HideTitleBar();
                    BasePopUp.Instance.Dismiss(true);


                    if (PlayerActivity.Instance != null)
                    {
                        var playerconfig = FileUtils.Instance.GetPlayerConfig();
                        // switching to maximized view;

                        if (!AppEnteredInFullScreenMode)
                        {
                            // dismiss all playing video widgets
                            SolveTraWidgetManager.Instance.DismissAllSolveTraWidgetPlaying(true);
                            PlayerActivity.Instance.ClearWidgets();

                            if (playerconfig != null)
                            {
                                if (playerconfig.AutoDisplayOn2)
                                {
                                    WindowState = System.Windows.WindowState.Maximized;
                                    this.IsBeingResized = false;
                                    PlayerActivity.Instance?.UpdatePlayerViewSize(new Size(Convert.ToInt32(this.Width), Convert.ToInt32(this.Height)),
                                                          (int)Left, (int)Top);
                                }
                                else
                                {

                                    Size size = MachineUtils.GetTotalWorkingDisplayArea();
                                    // A zero working area skips the resize, but the window style
                                    // and flag below still switch to full screen.
                                    if (size.Width > 0 && size.Height > 0)
                                    {
                                        this.IsBeingResized = false;
                                        PlayerActivity.Instance?.UpdateAppWindowSize(new Size(Convert.ToInt32(size.Width),
                                               Convert.ToInt32(size.Height)), AppEnteredInFullScreenMode);
                                    }

                                }

                                WindowStyle = System.Windows.WindowStyle.None;
                                ResizeMode = System.Windows.ResizeMode.NoResize;
                                AppEnteredInFullScreenMode = true;
                            }
                        }
                        else
                        {
                            // Leaving full screen with the player open restores a normal,
                            // borderless window that can be resized with a grip.
                            AppEnteredInFullScreenMode = false;
                            ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                            WindowState = System.Windows.WindowState.Normal;
                            WindowStyle = System.Windows.WindowStyle.None;
                        }

                        MakeTitleBarTransparent();
                    }
                    else
                    {
                        // Without the player, the keys just toggle between maximized borderless
                        // and a normal window with a resize grip.
                        if (AppEnteredInFullScreenMode)
                        {
                            AppEnteredInFullScreenMode = false;
                            ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
                            WindowState = System.Windows.WindowState.Normal;
                        }
                        else
                        {
                            WindowState = System.Windows.WindowState.Maximized;
                            WindowStyle = System.Windows.WindowStyle.None;
                            ResizeMode = System.Windows.ResizeMode.NoResize;
                            AppEnteredInFullScreenMode = true;
                        }
                    }

                    break;

                // Left and Right move the selection in the quit popup. Up and Down step through
                // channels in the channel popup.
                case Key.Left:
                    if (PopupControl != null && PopupControl is QuitApp)
                    {
                        ((QuitApp)PopupControl).ToggleButton(true);
                    }
                    break;

                case Key.Right:
                    if (PopupControl != null && PopupControl is QuitApp)
                    {
                        ((QuitApp)PopupControl).ToggleButton(false);
                    }
                    break;
                case Key.Up:
                    if (PopupControl != null && PopupControl is ChannelSelection)
                    {
                        ((ChannelSelection)PopupControl).KeyChannelUp();
                    }
                    break;
                case Key.Down:
                    if (PopupControl != null && PopupControl is ChannelSelection)
                    {
                        ((ChannelSelection)PopupControl).KeyChannelDown();
                    }
                    break;
                // Escape with no popup, or with the countdown popup: on the login screen with a
                // saved config, the player reopens in one second; otherwise the quit popup is
                // shown. With any other popup open, Escape dismisses it.
                case Key.Escape:
                    if (PopupControl == null || PopupControl is AppInitializingWindow)
                    {
                        if(_childUserControl != null && _childUserControl is LoginContainer )
                        {
                            var playerConfigs = FileUtils.Instance.GetPlayerConfig();
                            if (playerConfigs != null)
                            {
                                Instance.StartPlayerJustInOneSec();
                                break;
                            }
                           
                                PopupControl = new QuitApp();
                                BasePopUp.Instance.DisplayPopup(PopupControl);
                           
                        }
                        else
                        {
                            PopupControl = new QuitApp();
                            BasePopUp.Instance.DisplayPopup(PopupControl);
                        }
                        
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Key pressed 5: return" + keyPressed.ToString());
                        BasePopUp.Instance.Dismiss(true);
                    }

                    break;
                case Key.Return:
                   
                    // Validate license key under Login Container, in case the player is not configured yet.
                    if (_childUserControl != null && _childUserControl is LoginContainer)
                    {
                        ((LoginContainer)_childUserControl).ValidateLicenseKey();
                    }
                    else
                    {
                        // Outside the login screen, Return confirms the quit popup or saves the
                        // selected channel and resets the player. With any other popup it does
                        // nothing.
                        if (PopupControl != null && PopupControl is QuitApp)
                        {
                            ((QuitApp)PopupControl).OnEnterClick();
                        }
                        else if (PopupControl != null && PopupControl is ChannelSelection)
                        {
                            ((ChannelSelection)PopupControl).SaveChannelAndResetPlayer();
                        }
                    }
                        break;
                // These keys do nothing beyond being recorded as CurrentKeyPressed above.
                case Key.Select:
                    break;
                case Key.Print:
                    break;
                case Key.Execute:
                    break;
                case Key.Snapshot:
                    break;
                case Key.Insert:
                    break;
                case Key.Delete:
                    break;
                case Key.Help:
                    break;

                case Key.B:
                    break;

                case Key.D:
                    break;

                case Key.E:
                    break;


                case Key.G:
                    break;

                case Key.J:
                    break;

                case Key.K:
                    break;

                case Key.L:
                    break;

                case Key.N:
                    break;

                case Key.P:
                    break;

                case Key.R:
                    break;

                case Key.T:
                    break;

                case Key.U:
                    break;

                case Key.V:
                    break;

                case Key.X:
                    break;

                case Key.Y:
                    break;

                case Key.Z:
                    break;


                case Key.LWin:
                    break;

                case Key.RWin:
                    break;

                case Key.Apps:
                    break;

                case Key.Sleep:
                    break;
            }
        }

        public void HideNetworkStatusToast()
        {
            // Hidden keeps the toast's layout space, unlike Collapsed.
            NetworkStatus.Visibility = System.Windows.Visibility.Hidden;
        }

        public void ShowNetworkStatusToast()
        {
            // Shows the network status toast again in the same space.
            NetworkStatus.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
