/*
 * Shows one popup control at a time over the player through a lazily created singleton.
 * DisplayPopup closes any open popup, sizes the new control to full width and three quarters of
 * the device height, and starts a 30-second timer that closes it automatically. The popup, the
 * hosted control and the timer handler are shared fields; display and the dismiss methods queue
 * their work onto the application dispatcher. Dismiss closes and then lets the screen saver resume
 * if the player config enables it, while JustDismiss closes without that step and
 * UpdateDismissPopTimer restarts the countdown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DorreZo.Models.ResponseData;
using DorreZo.UI.UIControls;
using DorreZo.UI.Player;
using DorreZo.Utils;
using DorreZo.UI.CommonUI;

namespace DorreZo.PopUpWindow
{
    public class BasePopUp
    {
        private static BasePopUp _instance;
        private BasePopUpWindow _popup;
        private EventHandler _eventHandler;
        private UserControl _uIElement;
        /// <summary>
        /// One timer is reused for every popup; only its Tick handler is swapped on each display.
        /// </summary>
        private DispatcherTimer _dismissPopupDispatcherTimer = new DispatcherTimer();

        public static BasePopUp Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BasePopUp();
                }
                return _instance;
            }
        }

        public void DisplayPopup(UserControl uIElement)
        {
            _uIElement = uIElement;
            // Detaches the previously attached auto-dismiss handler, if any, before a new one is
            // added in the queued action.
            CloseDismissPopupDispatcherTimer();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Timeout path closes the popup like Dismiss and runs the screen-saver check with
                // its default isDismissViaEsc of true; this handler does not stop or detach
                // itself, the next DisplayPopup, Dismiss or JustDismiss does that.
                _eventHandler = (sender, e) =>
                {
                    if (_popup != null)
                    {
                        _uIElement = null;
                        _popup.IsOpen = false;
                        _popup = null;
                        AppRootContainer.Instance.CurrentKeyPressed = Key.None;
                        ExecuteScreenSaverProcessIfPlayerScreenSaverEnabled();
                    }
                };
                _dismissPopupDispatcherTimer.Tick += _eventHandler ;
                _dismissPopupDispatcherTimer.Interval = TimeSpan.FromSeconds(30);
                _dismissPopupDispatcherTimer.Start();

                // Closes a popup already shown so only one is open at a time.
                if (_popup != null)
                {
                    _uIElement = null;
                    _popup.IsOpen = false;
                    _popup = null;
                }

                System.Drawing.Size deviceRes = Utility.GetDeviceResolution();
                int width = deviceRes.Width;
                int height = deviceRes.Height;

                uIElement.Width = width;
                // The control gets full width and 75% of the height, e.g. on 1920x1080 it becomes
                // 1920 by 810.
                uIElement.Height = height - (height * 0.25);

                // A vertical offset of 12.5% leaves equal bands above and below the 75%-high
                // control; on a height of 1080 the offset is 135.
                _popup = new BasePopUpWindow()
                {
                    HorizontalOffset = 0,
                    VerticalOffset = height * (12.5/100),
                    MaxWidth = width,
                    MaxHeight = height,
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = uIElement
                };

                _popup.IsOpen = true;
                _popup.IsTopmost = true;
            }));
        }

        /// <summary>
        /// Unsubscribes and stops the shared timer only when a handler is attached; further calls
        /// then do nothing.
        /// </summary>
        private void CloseDismissPopupDispatcherTimer()
        {
            if (_eventHandler != null)
            {
                _dismissPopupDispatcherTimer.Tick -= _eventHandler;
                _dismissPopupDispatcherTimer.Stop();
                _eventHandler = null;
            }
        }

        /// <summary>
        /// Always clears AppRootContainer.PopupControl. If screen-saver mode is on and the close
        /// came via Esc, or the current popup control is not the ScreenSaver control, it restarts
        /// the screen-saver process, passing true as the last argument when no PlayerActivity
        /// instance exists.
        /// </summary>
        private void ExecuteScreenSaverProcessIfPlayerScreenSaverEnabled(bool isDismissViaEsc = true)
        {
            PlayerConfig pc = FileUtils.Instance.GetPlayerConfig();

            if (pc != null && pc.IsScreenSaverModeOn && (isDismissViaEsc || (AppRootContainer.Instance.PopupControl != null && !(AppRootContainer.Instance.PopupControl is DorreZo.UI.Feature.ScreenSaver))))
            {
                AppRootContainer.Instance.PopupControl = null;

                if (PlayerActivity.Instance == null)
                    AppRootContainer.Instance.ExecuteScreenSaverProcess("SCREENSAVER_SETTING_CHANGED", pc, true);
                else
                    AppRootContainer.Instance.ExecuteScreenSaverProcess("SCREENSAVER_SETTING_CHANGED", pc, false);
            }

            else
            {
                AppRootContainer.Instance.PopupControl = null;
            }
        }
        /// <summary>
        /// Should be called to execute the process in the block of view and dismiss particular popup page or control
        ///</summary>
        public void Dismiss(bool isDismissViaEsc= true)
        {
            // The key reset happens at once on the caller's thread, while the close itself is
            // queued to the dispatcher.
            AppRootContainer.Instance.CurrentKeyPressed = Key.None;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                CloseDismissPopupDispatcherTimer();
                // Screen-saver handling runs only when a popup was actually open, so dismissing
                // with nothing shown does nothing beyond the key reset and timer teardown.
                if (_popup != null)
                {
                    _uIElement = null;
                    _popup.IsOpen = false;
                    _popup = null;

                    ExecuteScreenSaverProcessIfPlayerScreenSaverEnabled(isDismissViaEsc); //Should be called after back to normal UI.                   
                }
            }));
        }

        /// <summary>
        /// Closes like Dismiss but skips the screen-saver step and leaves PopupControl untouched.
        /// </summary>
        public void JustDismiss()
        {
            AppRootContainer.Instance.CurrentKeyPressed = Key.None;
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
        /// Runs on the calling thread; an open popup is closed, resized to the full device
        /// resolution and reopened, and the hosted control gets full height here rather than the
        /// 75% set at display.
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

                if(_uIElement != null)
                {
                    _uIElement.Width = width;
                    _uIElement.Height = height;
                }
                _popup.IsOpen = true;
                _popup.IsTopmost = true;
            }
        }

        /// <summary>
        /// Stop followed by Start restarts the 30-second interval from zero.
        /// </summary>
        public void UpdateDismissPopTimer()
        {
            if (_dismissPopupDispatcherTimer != null)
            {
                _dismissPopupDispatcherTimer.Stop();
                _dismissPopupDispatcherTimer.Start();
            }
        }
    }
}
