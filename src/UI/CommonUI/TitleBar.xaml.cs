/*
 * Provides one shared title bar, built lazily by Instance, whose buttons minimise, maximise or
 * quit the app and which hides itself once input has gone idle. StartAutoTitleBarDismissTimer
 * attaches a handler to a repeating 5-second timer that calls Dismiss(false); that path reads the
 * last-input time and only takes the forced path when the value, scaled by 0.001, rounds above 10.
 * Showing and hiding change the root container's TitleBarOverlay rather than this control.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DorreZo.Manager;
using DorreZo.ScreenSaver;
using DorreZo.UI.Player;
using DorreZo.Utils;

namespace DorreZo.UI.CommonUI
{
    /// <summary>
    /// Interaction logic for TitleBar.xaml
    /// </summary>
    public partial class TitleBar : UserControl, IDisposable
    {
        public static readonly string MINIMIZE = "Minimize";
        public static readonly string MAXIMIZE = "Maximize";
        public static readonly string CLOSE = "Quit";

        /// <summary>
        /// Set by Instance and cleared by Dispose, so the next Instance read builds a fresh title
        /// bar.
        /// </summary>
        private static TitleBar _instance;

        /// <summary>
        /// Created once and reused; closing only stops it and detaches the handler.
        /// </summary>
        private DispatcherTimer _dismissTitleBarDispatcherTimer = new DispatcherTimer();
        private EventHandler _eventHandler;

        /// <summary>
        /// Assigned only when Instance creates the title bar, so Dismiss(false) depends on Instance
        /// having been read first.
        /// </summary>
        private static AllInputSources _lastInputTime;

        public TitleBar()
        {
            InitializeComponent();
            MouseEnter += (e, f) =>
            {
                Trace.WriteLine("Mouse enter in title bar");
            };
            MouseLeave += (e, f) =>
            {
                Trace.WriteLine("Mouse leave in title bar");
            };
        }

        public static TitleBar Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TitleBar();
                    _lastInputTime = new AllInputSources();
                }
                return _instance;
            }
        }

        public void Dispose()
        {
            _instance = null;
        }

        /// <summary>
        /// Optional parameters let code call these handlers without event arguments; minimising
        /// hides the bar before the player is minimised.
        /// </summary>
        public void Minimize_MouseLeftButtonDown(object sender = null, MouseButtonEventArgs e = null)
        {
            HideTitleBar();
            PlayerApp.Instance.MinimizePlayer();
        }

        /// <summary>
        /// Maximise and quit are routed as the W and Escape keys through the root container's
        /// keyboard handler, so they behave like those key presses.
        /// </summary>
        public void Maximize_MouseLeftButtonDown(object sender = null, MouseButtonEventArgs e = null)
        {
            AppRootContainer.Instance.KeyboardKeyReceived(Key.W); // Maximize the app
        }
        public void Quit_MouseLeftButtonDown(object sender = null, MouseButtonEventArgs e = null)
        {
            AppRootContainer.Instance.KeyboardKeyReceived(Key.Escape);
        }

        /// <summary>
        /// Does nothing unless a handler is attached, so repeated calls have no effect.
        /// </summary>
        public void CloseDismissPopupDispatcherTimer()
        {
            if (_eventHandler != null)
            {
                _dismissTitleBarDispatcherTimer.Tick -= _eventHandler;
                _dismissTitleBarDispatcherTimer.Stop();
                _eventHandler = null;
            }
        }

        /// <summary>
        /// The timer repeats every 5 seconds until a forced dismiss closes it.
        /// </summary>
        public void StartAutoTitleBarDismissTimer()
        {
            _eventHandler = (object sender, EventArgs e) =>
            {
                Dismiss(false);
            };

            _dismissTitleBarDispatcherTimer.Tick += _eventHandler;
            _dismissTitleBarDispatcherTimer.Interval = TimeSpan.FromSeconds(5);
            _dismissTitleBarDispatcherTimer.Start();
        }

        public void Dismiss(bool isForceDismiss = true)
        {
            try
            {
                if (!isForceDismiss)
                {
                    Trace.WriteLine("Mouse cursor is still inside the app");
                    // Convert.ToInt32 rounds half to even: 10600 scales to 10.6 and rounds to 11,
                    // which dismisses; 10500 scales to 10.5 and rounds to 10, and the bar stays.
                    if (Convert.ToInt32(_lastInputTime.GetLastInputTime(false) * 0.001) > 10)
                    {
                        Trace.WriteLine("Mouse cursor leaves the app");
                        System.Windows.Forms.Cursor.Hide();
                        System.Windows.Forms.Cursor.Show();
                        Dismiss(true); // Self call to dismiss title bar
                    }
                    return;
                }
                // The hide is queued on the UI dispatcher, and the timer is closed there too,
                // which stops further idle checks.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CloseDismissPopupDispatcherTimer();
                    HideTitleBar();
                    CloseDismissPopupDispatcherTimer();
                }));
            }
            catch (Exception e)
            {
                // Errors are traced and written to the error log rather than thrown.
                Trace.WriteLine("Error in hiding the title bar: " + e.Message);
                LogManager.Instance.Log("Error in hiding the title bar: " + e.Message, LogFile.ERROR_LOG);
            }
        }

        // Light weight method to hide the title bar
        public void HideTitleBar()
        {
            try
            {
                // Hide the outer container reference
                AppRootContainer.Instance.TitleBarOverlay.Visibility = Visibility.Hidden;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in hiding the title bar: " + e.Message);
                LogManager.Instance.Log("Error in hiding the title bar: " + e.Message, LogFile.ERROR_LOG);
            }
        }

        /// <summary>
        /// Visible undoes the Hidden set by HideTitleBar; no dismiss timer is started here.
        /// </summary>
        public void ShowTitleBar()
        {
            try
            {
                AppRootContainer.Instance.TitleBarOverlay.Visibility = Visibility.Visible;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in showing the title bar: " + e.Message);
                LogManager.Instance.Log("Error in showing the title bar: " + e.Message, LogFile.ERROR_LOG);
            }
        }
    }
}
