/*
 * Lets the user set the screensaver timeout or turn it off, and reports the outcome to a
 * subscribed IScreenSaver. The player config is read once in the constructor and edited in place.
 * SubscribeScreenSaver must come first, because UpdateScreenSaverTimeoutTime does nothing without
 * a listener. A real change sends machine attributes through WcfClient without waiting, writes the
 * config file and notifies the listener with CHANGED or OFF; Escape or a choice that changes
 * nothing sends CANCELED. Each choice except Escape then dismisses the popup.
 */
using DorreZo.Listener;
using DorreZo.Models.ResponseData;
using DorreZo.PopUpWindow;
using DorreZo.Service;
using DorreZo.UI.CommonUI;
using DorreZo.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

using DorreZo.Manager;

namespace DorreZo.UI.Feature
{
    /// <summary>
    /// Screen Saver Page
    /// </summary>
    public partial class ScreenSaver : UserControl
    {

        /// <summary>
        /// Codes passed first to ExecuteScreenSaverProcess; CHANGED and OFF come with the saved
        /// config, and CANCELED with null on Escape or with the config when nothing changed.
        /// </summary>
        public const string SCREENSAVER_SETTING_CHANGED = "SCREENSAVER_SETTING_CHANGED"; //Update screensaver setting
        public const string SCREENSAVER_SETTING_OFF = "SCREENSAVER_SETTING_OFF"; //Turn OFF screensaver setting & reboot
        public const string SCREENSAVER_SETTING_CANCELED = "SCREENSAVER_SETTING_CANCELED"; //Cancel clicked

        private IScreenSaver _iScreenSaver;

        /// <summary>
        /// Loaded once in the constructor; edits go to this object and are written back to the
        /// player config file.
        /// </summary>
        private PlayerConfig _pc;
        public ScreenSaver()
        {
            InitializeComponent();
            UIHeader uiHeaderForScreenSaver = new UIHeader();
            uiHeaderForScreenSaver.ScreenName = "ScreenSaver";
            uiHeaderForScreenSaver.IsESCIconShow = Visibility.Visible;
            uiHeaderForScreenSaver.IsHelpIconShow = Visibility.Visible;
            uiHeaderForScreenSaver.ScreenIconURI = Utility.GetImageFromName("ic_s_selected.png");
            this.DataContext = uiHeaderForScreenSaver;

            // update setting
            _pc = FileUtils.Instance.GetPlayerConfig();
        }

        public void SubscribeScreenSaver(IScreenSaver screenSaver)
        {
            _iScreenSaver = screenSaver;
        }

        private void OnSelectScreenTimeout(object sender, MouseButtonEventArgs e)
        {
            // Each StackPanel's Tag holds a timeout in seconds, the unit named in the log lines
            // below.
            int screenTimeout = Convert.ToInt32((sender as StackPanel).Tag);
            UpdateScreenSaverTimeoutTime(screenTimeout);
        }


        private void OnESC(object sender, MouseButtonEventArgs e)
        {
            UpdateScreenSaverTimeoutTime(-1);
        }

        private void OnTurnOff(object sender, MouseButtonEventArgs e)
        {
            // Zero is the value that turns the screensaver off; -1 is Escape.
            UpdateScreenSaverTimeoutTime(0); //Turn OFF Screensaver
        }


        public void UpdateScreenSaverTimeoutTime(int screenTimeout)
        {
            if (_iScreenSaver != null)
            {
                if (screenTimeout == -1)
                { //User clicked Cancel

                    _iScreenSaver.ExecuteScreenSaverProcess(SCREENSAVER_SETTING_CANCELED, null);
                }
                else
                { //User changed screen saver mode or timout. or OFF

                    // Example: stored on with 30, picking 30 is no change and sends CANCELED;
                    // stored off with 30, picking 30 turns it on and sends only the on flag.
                    // Picking 0 while already off also enters here, sending no attribute but still
                    // writing the file and reporting OFF.
                    if (_pc.ScreensaverTimeout != screenTimeout || !_pc.IsScreenSaverModeOn)
                    {
                        // Exceptions thrown here synchronously, including from the file write, are
                        // logged, and the popup is still dismissed; failures of the server tasks
                        // come later and never reach this catch.
                        try
                        {
                            if (screenTimeout == 0)
                            {
                                // turn off screensaver
                                if (_pc.IsScreenSaverModeOn)
                                {
                                    // The call is not awaited; ContinueWith logs after the task
                                    // finishes, whether it succeeded or failed, so the file is
                                    // written without waiting for it.
                                    WcfClient.Instance.SaveMachineAttribute(Manager.MachineLocalPreferenceManager.Instance.AuthToken, MachineUtils.MachineName, (int)Models.MachineAttribute.MachineAttributeID.SCREEN_SAVER, "0").ContinueWith(task =>
                                    {
                                        Trace.WriteLine("UpdateScreenSaverTimeoutTime: Screensaver mode change to Normal mode");
                                        LogManager.Instance.Log("UpdateScreenSaverTimeoutTime: Screensaver mode change to Normal mode");
                                    });
                                }
                                // The stored timeout is kept when turning off, so later picking
                                // the same value only sends the on flag.
                                _pc.IsScreenSaverModeOn = false;
                            }
                            else
                            {
                                // turn on screensaver            
                                if (!_pc.IsScreenSaverModeOn)
                                {
                                    WcfClient.Instance.SaveMachineAttribute(Manager.MachineLocalPreferenceManager.Instance.AuthToken, MachineUtils.MachineName, (int)Models.MachineAttribute.MachineAttributeID.SCREEN_SAVER, "1").ContinueWith(task =>
                                    {
                                        Trace.WriteLine("UpdateScreenSaverTimeoutTime: Normal mode change to Screensaver mode");
                                        LogManager.Instance.Log("UpdateScreenSaverTimeoutTime: Normal mode change to Screensaver mode");
                                    });
                                }
                                _pc.IsScreenSaverModeOn = true;
                                // The timeout attribute is sent only when it differs; the
                                // screensaver attribute holds the on or off flag.
                                if (_pc.ScreensaverTimeout != screenTimeout)
                                {
                                    WcfClient.Instance.SaveMachineAttribute(Manager.MachineLocalPreferenceManager.Instance.AuthToken, MachineUtils.MachineName, (int)Models.MachineAttribute.MachineAttributeID.SCREEN_SAVER_TIMEOUT, screenTimeout.ToString()).ContinueWith(task =>
                                    {
                                        Trace.WriteLine($"UpdateScreenSaverTimeoutTime: Screensaver mode timeout changed to {screenTimeout} sec");
                                        LogManager.Instance.Log($"UpdateScreenSaverTimeoutTime: Screensaver mode timeout changed to {screenTimeout} sec");
                                    });
                                }
                                _pc.ScreensaverTimeout = screenTimeout;
                            }
                            // The config is saved, and the listener gets the updated config right
                            // away.
                            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, _pc, false);
                            // The listener gets CHANGED when the mode ends up on and OFF when it
                            // ends up off.
                            if (_pc.IsScreenSaverModeOn && _iScreenSaver != null)
                            {
                                _iScreenSaver.ExecuteScreenSaverProcess(SCREENSAVER_SETTING_CHANGED, _pc);
                            }
                            else if (_iScreenSaver != null)
                            {
                                _iScreenSaver.ExecuteScreenSaverProcess(SCREENSAVER_SETTING_OFF, _pc);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("UpdateScreenSaverTimeoutTime:: Error: " + ex.Message);
                            LogManager.Instance.Log("UpdateScreenSaverTimeoutTime:: Error: " + ex.Message);
                        }
                    }
                    else
                    {
                        // Nothing changed, so CANCELED is sent, but with the config, unlike the
                        // Escape path, which passes null.
                        _iScreenSaver.ExecuteScreenSaverProcess(SCREENSAVER_SETTING_CANCELED, _pc);
                    }

                    // Runs after the listener is notified, for every choice except Escape.
                    BasePopUp.Instance.Dismiss(true);
                }
            }
        }        
    }
}
