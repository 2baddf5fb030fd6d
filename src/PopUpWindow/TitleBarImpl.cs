/*
 * Shows a 50-unit-high title bar at the player window's position through a lazily created
 * singleton and hides it after five seconds unless the mouse flag says the pointer is over the
 * app. DisplayTitleBar ignores calls while the bar is open, otherwise builds the popup, places it
 * from the app window and starts the timer. Each tick calls Dismiss(false), which either hides the
 * bar or, while isMouseWithInApp is set, waits until the system reports more than 10 seconds
 * without input. Hiding through Dismiss also disposes the TitleBar instance.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using DorreZo.UI.UIControls;
using DorreZo.Utils;
using DorreZo.UI.CommonUI;
using DorreZo.ScreenSaver;
using DorreZo.Manager;
using System.Windows.Controls;

namespace DorreZo.PopUpWindow
{
    public class TitleBarImpl
    {
        private static TitleBarImpl _instance;
        private BasePopUpWindow _popup;
        private EventHandler _eventHandler;
        private UserControl _uIElement;
        private DispatcherTimer _dismissPopupDispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Public static flag that keeps the bar open on timer ticks; this class only ever clears
        /// it.
        /// </summary>
        public static bool isMouseWithInApp = false;
        /// <summary>
        /// Idle tracker created together with the singleton and read only by the non-forced
        /// Dismiss.
        /// </summary>
        private static AllInputSources _lastInputTime;

        public static TitleBarImpl Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TitleBarImpl();
                    _lastInputTime = new AllInputSources();
                }
                return _instance;
            }
        }

        public void DisplayTitleBar(UserControl uIElement)
        {
            // A call while the bar is open only logs and does not restart the countdown;
            // UpdateDismissPopTimer does that.
            if (_popup != null && _popup.IsOpen)
            {
                Trace.WriteLine("title bar is being displayed");
            }
            else
            {
                _uIElement = uIElement;
                CloseDismissPopupDispatcherTimer();

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Ticks call the non-forced Dismiss, which may return without closing when the
                    // mouse is inside; the handler stays attached, so the check repeats every five
                    // seconds.
                    _eventHandler = (sender, e) => 
                    {
                        if (_popup != null)
                        {
                            Dismiss(false);
                        }
                    };
                    _dismissPopupDispatcherTimer.Tick += _eventHandler;
                    _dismissPopupDispatcherTimer.Interval = TimeSpan.FromSeconds(5);
                    _dismissPopupDispatcherTimer.Start();
                    if (_popup != null)
                    {
                        _uIElement = null;
                        _popup.IsOpen = false;
                        _popup = null;
                        isMouseWithInApp = false;
                    }

                    System.Drawing.Size appWindowSize = PlayerApp.Instance.AppWindowSize;
                    // Width falls back to PlayerWidthByChannelTargetRes when the app window width
                    // is 0 or less.
                    int width = (int)PlayerApp.Instance.PlayerWidthByChannelTargetRes;

                    if (appWindowSize.Width > 0)
                    {
                        width = appWindowSize.Width;
                    }

                    int height = 50;

                    uIElement.Width = width;
                    uIElement.Height = height;
                    
                    _popup = new BasePopUpWindow()
                    {
                        MaxWidth = width,
                        MaxHeight = height,
                        VerticalAlignment = VerticalAlignment.Center,
                        VerticalOffset = PlayerApp.Instance.AppWindowLocationY,
                        HorizontalOffset = PlayerApp.Instance.AppWindowLocationX,
                        Child = uIElement,
                        AllowsTransparency = true,
                        IsTopmost = true
                    };

                    // The actual window placement overrides the PlayerApp offsets: a maximized
                    // window puts the bar at 0,0, otherwise Top and Left are applied only when
                    // positive, so a window at or beyond the screen's top or left edge keeps the
                    // PlayerApp values.
                    Window window = AppRootContainer.Instance.ApplicationWindow;

                    if (window != null)
                    {
                        if (window.WindowState == WindowState.Maximized)
                        {
                            System.Diagnostics.Trace.Write("App is maximized.");
                            _popup.VerticalOffset = 0;
                            _popup.HorizontalOffset = 0;
                        }
                        else
                        {
                            if (window.Top > 0) _popup.VerticalOffset = window.Top;
                            if (window.Left > 0) _popup.HorizontalOffset = window.Left;
                        }
                    }                  
                    _popup.IsOpen = true;
                }));
            }
        }      

        private void CloseDismissPopupDispatcherTimer()
        {
            if(_eventHandler != null)
            {
                _dismissPopupDispatcherTimer.Tick -= _eventHandler;
                _dismissPopupDispatcherTimer.Stop();
                _eventHandler = null;
            }
        }

        /// <summary>
        /// Should be called all title bar and popup UI is to be closed
        /// </summary>
        public void Dismiss(bool isForceDismiss = true)
        {
            try
            {
                // The non-forced path keeps the bar while isMouseWithInApp is set unless idle time
                // exceeds 10 seconds; milliseconds are scaled by 0.001 and rounded, e.g. 10600 ms
                // gives 11 and closes, 10400 ms gives 10 and does not.
                if(!isForceDismiss)
                {
                    if(isMouseWithInApp)
                    {
                        Trace.WriteLine("Mouse cursor is still inside the app");
                        if (Convert.ToInt32(_lastInputTime.GetLastInputTime(false) * 0.001) > 10)
                        {
                            Trace.WriteLine("Mouse cursor leaves the app");
                            System.Windows.Forms.Cursor.Hide();
                            System.Windows.Forms.Cursor.Show();
                            isMouseWithInApp = false;
                            // The nested call uses the forced default, so it closes without
                            // checking the mouse flag again.
                            Dismiss();
                        }
                        // Returns whether or not it closed; with the mouse inside and recent input
                        // the bar stays and the next tick checks again.
                        return;
                    }
                }

                // The try block covers only the synchronous part; an exception inside the queued
                // action is not caught here.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CloseDismissPopupDispatcherTimer();
                    if (_popup != null)
                    {
                        _uIElement = null;
                        _popup.IsOpen = false;
                        _popup = null;
                    }

                    // TitleBar is disposed even when no popup was open.
                    TitleBar.Instance.Dispose();
                }));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in hiding the title bar: " + ex.Message);
                LogManager.Instance.Log("Error in hiding the title bar: " + ex.Message, LOG_TYPE.CONFIG);
            }
        }

        /// <summary>
        /// Closes without the mouse check and without disposing TitleBar.
        /// </summary>
        public void JustDismiss()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                CloseDismissPopupDispatcherTimer();

                if (_popup != null)
                {
                    _uIElement = null;
                    _popup.IsOpen = false;
                    _popup = null;
                }
            }));
        }

        /// <summary>
        /// Runs on the calling thread; an open bar is closed, resized to the full device resolution
        /// and reopened.
        /// </summary>
        public void UpdatePopupDimens()
        {
            if (_popup != null && _popup.IsOpen)
            {
                _popup.IsOpen = false;
                System.Drawing.Size deviceRes = Utils.Utility.GetDeviceResolution();
                int width = deviceRes.Width;
                int height = deviceRes.Height;
                _popup.Width = width;
                _popup.Height = height;

                if (_uIElement != null)
                {
                    _uIElement.Width = width;
                    _uIElement.Height = height;
                }
                _popup.IsOpen = true;
            }
        }

        /// <summary>
        /// Stop followed by Start restarts the five-second interval from zero.
        /// </summary>
        public void UpdateDismissPopTimer()
        {
            if(_dismissPopupDispatcherTimer != null)
            {
                _dismissPopupDispatcherTimer.Stop();
                _dismissPopupDispatcherTimer.Start();
            }
        }
    }
}
