/*
 * Hosts the login screen: a home tab and a business tab, each swapping a login control into
 * TabContentLayout, plus a background player that starts two seconds after construction. The child
 * login control reports back through OnPlayerLicenseInfo. That method checks the result, saves any
 * auth token and calls GetPlayerConfig. GetPlayerConfig fetches the player configuration, saves it
 * and checks the server connection, or switches to an error view. _userControl always points at
 * the control last put into TabContentLayout, and the loader, Return key and license validation
 * calls are sent to it by its runtime type. OnShowLoginUIByType swaps the content to another login
 * view or the error view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using System.Windows.Media;
using DorreZo.Listener;
using DorreZo.Models;
using DorreZo.Service;
using DorreZo.UI.CommonUI;
using DorreZo.UI.Player;
using DorreZo.Utils;
using DorreZo.Listener.PropertyChangeListener;
using DorreZo.Models.ResponseData;
using DorreZo.Manager;

namespace DorreZo.UI.Login
{
    public partial class LoginContainer : UserControl, ILogin, IDisposable
    {
        /// <summary>
        /// Header bound as DataContext; it shows only the logout icon, with no Escape or Help icon.
        /// </summary>
        private readonly UIHeader uIHeader;
        /// <summary>
        /// Picks which tab's control ApplyTabStyle builds; starts true, so the home tab opens
        /// first.
        /// </summary>
        private bool _isHomeTabSelected = true;
        /// <summary>
        /// Current content control. The loader and Return key handling depend on its concrete type,
        /// so it must be replaced whenever TabContentLayout's child changes.
        /// </summary>
        private UserControl _userControl;
        /// <summary>
        /// Last key seen, used to ignore the same key arriving twice in a row.
        /// </summary>
        private Key _currentKeyPressed;
        /// <summary>
        /// Runs once: the handler below unsubscribes itself and stops the timer on its first tick.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _loginBackgroundPlayerDispatcherTimer = new();
        /// <summary>
        /// Kept in a field so the lambda can remove exactly this delegate from Tick.
        /// </summary>
        private readonly EventHandler _loginBackgroundPlayerEventHandler;
        /// <summary>
        /// Exposes the Player grid so the background player manager, which gets this container, can
        /// reach it.
        /// </summary>
        public Grid PlayerView { get { return this.Player; } }
        public LoginContainer()
        {
            InitializeComponent();
            try
            {
                // An empty size (0x0) means no resolution was found, and the size from XAML stays.
                System.Drawing.Size dm = Utility.GetDeviceResolution();
                if (!dm.IsEmpty)
                {
                    Width = dm.Width;
                    Height = dm.Height;
                }
                // Always true at this point, so construction always opens the home tab with its
                // control.
                if (_isHomeTabSelected)
                {
                    ApplyTabStyle(HomeTab, BusinessTab);
                }

                uIHeader = new UIHeader
                {
                    IsESCIconShow = Visibility.Collapsed,
                    IsHelpIconShow = Visibility.Collapsed,
                    IsLogoutIconShow = Visibility.Visible,
                    ScreenName = "License #",
                    ScreenIconURI = Utility.GetImageFromName("ic_0_selected.png")
                };
                this.DataContext = uIHeader;
                StopPlayerIfRunning();
                // Starting the background player 2 seconds later lets the window finish loading
                // first. The handler detaches and stops the timer before calling the manager, so a
                // throw there cannot make it fire again.
                _loginBackgroundPlayerEventHandler = (sender, e) =>
                {
                    _loginBackgroundPlayerDispatcherTimer.Tick -= _loginBackgroundPlayerEventHandler;
                    _loginBackgroundPlayerDispatcherTimer.Stop();
                    LoginBackgroundPlayerManager.Instance.SetBackgroundPlayer(this);
                };
                _loginBackgroundPlayerDispatcherTimer.Tick += _loginBackgroundPlayerEventHandler;
                _loginBackgroundPlayerDispatcherTimer.Interval = TimeSpan.FromSeconds(2);
                _loginBackgroundPlayerDispatcherTimer.Start();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in initializing login container: " + ex.Message);
                LogManager.Instance.Log("Error in initializing login container: " + ex.Message, Utils.LogLevel.ERROR);
            }
        }
        /// <summary>
        /// fetches the key pressed on keyboard
        /// </summary>
        private void KeyboardKeyReceived(object sender, KeyEventArgs args)
        {
            try
            {
                Key keyPressed = args.Key;
                // A non-Return key that matches the previous key is dropped. For example, A then A
                // handles only the first, while A, B, A handles all three. Return always passes,
                // so a retried validation is not lost.
                if (_currentKeyPressed == keyPressed && keyPressed != Key.Return) return;
                _currentKeyPressed = keyPressed;
                switch (keyPressed)
                {
                    case Key.Return:
                        // Only the license-key control reacts to Return; other login views ignore
                        // it.
                        if (_userControl != null && _userControl is LicenseKeyBasedLogin uc)
                        {
                            uc.ValidateLicenceKey();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in KeyboradKeyReceived: " + ex.Message);
                LogManager.Instance.Log("Error in KeyboradKeyReceived: " + ex.Message, Utils.LogLevel.ERROR);
            }
        }


        /// <summary>
        /// Public entry for the same check as Return, and a no-op unless the license-key control is
        /// showing.
        /// </summary>
        public void ValidateLicenseKey()
        {
            if (_userControl != null && _userControl is LicenseKeyBasedLogin uc)
            {
                uc.ValidateLicenceKey();
            }
        }
        /// <summary>
        /// Makes SelectedTab taller (190x51) with no bottom border, so it joins the content border.
        /// The other tab becomes a smaller (180x41) closed box. The content is then rebuilt for
        /// whichever tab _isHomeTabSelected names, so callers must set that flag first. The two tab
        /// arguments only control styling.
        /// </summary>
        private void ApplyTabStyle(Border SelectedTab, Border UnSelectedTab)
        {
            try
            {
                UnSelectedTab.Width = 180;
                UnSelectedTab.Height = 41;
                UnSelectedTab.BorderThickness = new Thickness(0.5);
                UnSelectedTab.CornerRadius = new CornerRadius(3);
                UnSelectedTab.Margin = new Thickness(0, 0, 10, 10);
                SelectedTab.Width = 190;
                SelectedTab.Height = 51;
                SelectedTab.BorderThickness = new Thickness(0.5, 0.5, 0.5, 0);
                SelectedTab.CornerRadius = new CornerRadius(3, 3, 0, 0);
                SelectedTab.Margin = new Thickness(0);
                if (TabContentLayout.Children.Count > 0)
                {
                    TabContentLayout.Children.Clear();
                }
                // Home picks the B2C control and business picks the B2B control; the content
                // border's square corner sits under the selected tab.
                if (_isHomeTabSelected)
                {
                    UnSelectedTab.Margin = new Thickness(10, 0, 0, 10);
                    HomeLabel.Margin = new Thickness(0, 11, 0, 0);
                    BusinessLabel.Margin = new Thickness(0, 4, 0, 0);
                    TabContentLayoutBorder.CornerRadius = new CornerRadius(0, 3, 3, 3);
                    _userControl = new B2CBasedLogin(this);
                    TabContentLayout.Children.Add(_userControl);
                }
                else
                {
                    UnSelectedTab.Margin = new Thickness(0, 0, 10, 10);
                    HomeLabel.Margin = new Thickness(0, 4, 0, 0);
                    BusinessLabel.Margin = new Thickness(0, 11, 0, 0);
                    TabContentLayoutBorder.CornerRadius = new CornerRadius(3, 0, 3, 3);
                    _userControl = new B2BBasedLogin(this);
                    TabContentLayout.Children.Add(_userControl);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in ApplyTabStyle: " + ex.Message);
                LogManager.Instance.Log("Error in ApplyTabStyle: " + ex.Message, Utils.LogLevel.ERROR);
            }
        }
        private void OnTabSelected(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Tabs are told apart by their XAML Name, so renaming HomeTab or BusinessTab in
                // XAML breaks the switch.
                string selectedTabName = ((FrameworkElement)sender).Name;
                if (string.IsNullOrEmpty(selectedTabName)) return;
                switch (selectedTabName)
                {
                    case "HomeTab":
                        // Clicking the tab already open does nothing, so its control and any typed
                        // input are not rebuilt.
                        if (!_isHomeTabSelected)
                        {
                            _isHomeTabSelected = true;
                            ApplyTabStyle(HomeTab, BusinessTab);
                        }
                        break;
                    case "BusinessTab":
                        if (_isHomeTabSelected)
                        {
                            _isHomeTabSelected = false;
                            ApplyTabStyle(BusinessTab, HomeTab);
                        }
                        break;
                    case "Error":
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in OnTabSelected: " + ex.Message);
                LogManager.Instance.Log("Error in OnTabSelected: " + ex.Message, Utils.LogLevel.ERROR);
            }
        }
        /// <summary>
        /// ContinueWith runs on a pool thread, so all UI and preference work is marshalled back
        /// through the dispatcher. Reading task.Result rethrows a failed call, and the catch below
        /// logs it and shows the error view.
        /// </summary>
        private async void GetPlayerConfig(string licenseKey, string loginType)
        {
            await WcfClient.Instance.GetPlayerConfigsByMachine(licenseKey, NetworkUtils.MachineIP).ContinueWith(task =>
            {
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        // The recovery state is reset once the reply arrives, whether or not the
                        // call succeeded.
                        NetworkRecoveryManager.Instance.ResetNetworkRecoveryProcess();
                        List<dynamic> playerConfigs = task.Result;
                        // No configs means the license is unknown: the saved and runtime machine
                        // names are cleared before the error view shows.
                        if (playerConfigs == null || playerConfigs.Count == 0)
                        {
                            MachineLocalPreferenceManager.Instance.MachineName = "";
                            MachineUtils.MachineName = "";
                            MachineUtils.MachineName = "";
                            OnDisplayError("LICENSE_NOT_EXIST_IN_OMNI", licenseKey);
                        }
                        else if (((JProperty)((JContainer)playerConfigs[0]).First).Name != "Error")
                        {
                            // Only the first deserialized config is used for saving and for the
                            // server check.
                            List<PlayerConfig> pc = Utility.DeserializeObject<List<PlayerConfig>>(playerConfigs);
                            if (pc != null && pc.Count > 0)
                            {
                                // The license key becomes the machine name, in both saved
                                // preferences and the runtime value.
                                MachineLocalPreferenceManager.Instance.MachineName = licenseKey;
                                MachineUtils.MachineName = licenseKey;
                                // The config is saved before the server check and the loader stop.
                                FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, pc.ElementAt(0), false);
                                // The loader stops only after the server check call returns, so it
                                // keeps running while that call runs.
                                AppRootContainer.Instance.CheckServerConnection(pc.ElementAt(0), true);
                                StopLoader();
                            }
                            else
                            {
                                MachineLocalPreferenceManager.Instance.MachineName = "";
                                MachineUtils.MachineName = "";
                                MachineUtils.MachineName = "";
                                OnDisplayError("LICENSE_NOT_EXIST_IN_OMNI", licenseKey);
                            }
                        }
                        else
                        {
                            OnDisplayError("LICENSE_NOT_EXIST_IN_OMNI", licenseKey);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Error in GetPlayerConfigsByMachine: " + ex.Message);
                        LogManager.Instance.Log("Error in GetPlayerConfigsByMachine: " + ex.Message, Utils.LogLevel.ERROR);
                        OnDisplayError("UNBLE_TO_GET_RESPONSE_FROM_OMNISERVER", licenseKey);
                    }
                });
            }
            );
        }
        /// <summary>
        /// Called by the constructor; has no body.
        /// </summary>
        private void StopPlayerIfRunning()
        {
        }
        /// <summary>
        /// Stops the spinner on whichever login control is showing; does nothing when that is the
        /// error view or no control exists.
        /// </summary>
        private void StopLoader()
        {
            try
            {
                if (_userControl != null)
                {
                    if (_userControl is LicenseKeyBasedLogin uc)
                    {
                        uc.StopLoader();
                    }
                    else if (_userControl is B2BBasedLogin uc1)
                    {
                        uc1.StopLoader();
                    }
                    else if (_userControl is B2CBasedLogin uc2)
                    {
                        uc2.StopLoader();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in StopLoader: " + ex.Message);
                LogManager.Instance.Log("Error in StopLoader: " + ex.Message, Utils.LogLevel.ERROR);
            }
        }
        /// <summary>
        /// Mirrors StopLoader, with the same checks by type.
        /// </summary>
        private void StartLoader()
        {
            try
            {
                if (_userControl != null)
                {
                    if (_userControl is LicenseKeyBasedLogin uc)
                    {
                        uc.StartLoader();
                    }
                    else if (_userControl is B2BBasedLogin uc1)
                    {
                        uc1.StartLoader();
                    }
                    else if (_userControl is B2CBasedLogin uc2)
                    {
                        uc2.StartLoader();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in StartLoader: " + ex.Message);
                LogManager.Instance.Log("Error in StartLoader: " + ex.Message, Utils.LogLevel.ERROR);
            }
        }
        /// <summary>
        /// Handles the login result from a child control. It disposes the background player, clears
        /// running tasks and starts the loader, then checks the result. An error message or empty
        /// machine name shows the error view and returns. The license-key flow shows the machine
        /// name as the key; other flows pass the SSO claim.
        /// </summary>
        public void OnPlayerLicenseInfo(MachineSSO machineSSOResult)
        {
            try
            {
                LoginBackgroundPlayerManager.Instance.Dispose();
                Utility.ClearAllRunningTasksAndPreviousQueue();
                StartLoader();
                // This null check guards the whole if/else below. With no current control, the
                // error checks are skipped and the config fetch runs directly.
                if (_userControl != null)
                    if (machineSSOResult.LoginType == "LICENSE_KEY_BASED_LOGIN")
                    {
                        if (!string.IsNullOrEmpty(machineSSOResult.ErrorMessage))
                        {
                            OnDisplayError(machineSSOResult.ErrorMessage, machineSSOResult.MachineName);
                            return;
                        }
                        else if (string.IsNullOrEmpty(machineSSOResult.MachineName))
                        {
                            OnDisplayError("LICENSE_NOT_EXIST_IN_OMNI", machineSSOResult.MachineName);
                            return;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(machineSSOResult.ErrorMessage))
                        {
                            OnDisplayError(machineSSOResult.ErrorMessage, machineSSOResult.SSOClaimDTO);
                            return;
                        }
                        else if (string.IsNullOrEmpty(machineSSOResult.MachineName))
                        {
                            OnDisplayError("LICENSE_NOT_EXIST_IN_OMNI", machineSSOResult.SSOClaimDTO);
                            return;
                        }
                    }
                // Only a positive token is saved, so a zero or negative value keeps any token
                // saved earlier.
                if (machineSSOResult.OmniAuthToken > 0)
                {
                    MachineLocalPreferenceManager.Instance.AuthToken = machineSSOResult.OmniAuthToken;
                }
                // The machine name serves as the license key for the config lookup. The login type
                // is passed on as well.
                GetPlayerConfig(machineSSOResult.MachineName, machineSSOResult.LoginType);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in OnPlayerLicenseInfo: " + ex.Message);
                LogManager.Instance.Log("Error in OnPlayerLicenseInfo: " + ex.Message, Utils.LogLevel.ERROR);
            }
        }
        /// <summary>
        /// SSO error view. It also disposes the background player, which the license-key overload
        /// does not. An empty errorText shows the error view with no details.
        /// </summary>
        public void OnDisplayError(string errorText, SSOClaimDTO sSOClaim)
        {
            try
            {
                LoginBackgroundPlayerManager.Instance.Dispose();
                StopLoader();
                if (!string.IsNullOrEmpty(errorText))
                {
                    LoginError loginError = new();
                    // For USER_NOT_EXIST_IN_OMNI, the icon and email appear only when the claim
                    // has a login type; otherwise only the message shows.
                    if (errorText == "USER_NOT_EXIST_IN_OMNI")
                    {
                        loginError.BackLoginOne = "Back to log in";
                        if (sSOClaim != null && !string.IsNullOrEmpty(sSOClaim.LoginType))
                        {
                            loginError.LoginWithIconURI = LoginManager.GetLoginTypeIconURI(sSOClaim.LoginType);
                            loginError.LoginErrorMessage = LoginManager.GetErrorMessage(errorText);
                            loginError.LoginUserID = sSOClaim.Email;
                        }
                        else
                        {
                            loginError.LoginErrorMessage = LoginManager.GetErrorMessage(errorText);
                        }
                    }
                    else
                    {
                        // Other errors always show the message; email and icon are added when a
                        // claim is present.
                        loginError.BackLoginOne = "Back to log in";
                        loginError.LoginErrorMessage = LoginManager.GetErrorMessage(errorText);
                        if (sSOClaim != null)
                        {
                            loginError.LoginUserID = sSOClaim.Email;
                            if (sSOClaim.LoginType != null) loginError.LoginWithIconURI = LoginManager.GetLoginTypeIconURI(sSOClaim.LoginType);
                        }
                    }
                    OnShowLoginUIByType("SHOW_LOGIN_ERROR", loginError);
                }
                else
                {
                    OnShowLoginUIByType("SHOW_LOGIN_ERROR", null);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in OnDisplayError: " + ex.Message);
                LogManager.Instance.Log("Error in OnDisplayError: " + ex.Message, Utils.LogLevel.ERROR);
            }
        }
        /// <summary>
        /// License-key error view with two back options. The Dorrezo icon is always set, and the
        /// license icon is added only for LICENSE_NOT_EXIST_IN_OMNI.
        /// </summary>
        public void OnDisplayError(string errorText, string licenseKey)
        {
            try
            {
                StopLoader();
                if (!string.IsNullOrEmpty(errorText))
                {
                    LoginError loginError = new()
                    {
                        BackLoginOne = "Log in",
                        BackLoginTwo = "Add key",
                        LoginTypeIconURI = LoginManager.GetLoginTypeIconURI("Dorrezo"),
                        LoginErrorMessage = LoginManager.GetErrorMessage(errorText),
                        LoginUserID = licenseKey
                    };
                    if (errorText == "LICENSE_NOT_EXIST_IN_OMNI")
                    {
                        loginError.LoginWithIconURI = LoginManager.GetLoginTypeIconURI("License");
                    }
                    OnShowLoginUIByType("SHOW_LOGIN_ERROR", loginError);
                }
                else
                {
                    OnShowLoginUIByType("SHOW_LOGIN_ERROR", null);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in OnDisplayError: " + ex.Message);
                LogManager.Instance.Log("Error in OnDisplayError: " + ex.Message, Utils.LogLevel.ERROR);
            }
        }
        /// <summary>
        /// Clears the content and installs the view for loginType. The Google and Office365 types
        /// rebuild the login control of the open tab. Any other unlisted value leaves the content
        /// empty, while _userControl still points at the removed control.
        /// </summary>
        public void OnShowLoginUIByType(string loginType, LoginError loginError = null)
        {
            try
            {
                if (TabContentLayout.Children.Count > 0)
                {
                    TabContentLayout.Children.Clear();
                }
                switch (loginType)
                {
                    case "B2B_GOOGLE_LOGIN":
                    case "B2B_OFFICE365_LOGIN":
                        if (_isHomeTabSelected == true)
                        {
                            _userControl = new B2CBasedLogin(this);
                        }
                        else
                        {
                            _userControl = new B2BBasedLogin(this);
                        }
                        TabContentLayout.Children.Add(_userControl);
                        break;
                    case "LICENSE_KEY_BASED_LOGIN":
                        _userControl = new LicenseKeyBasedLogin(this);
                        TabContentLayout.Children.Add(_userControl);
                        break;
                    case "SHOW_LOGIN_ERROR":
                        // The error view gets this container and the error details; loginError may
                        // be null when no error text was given.
                        _userControl = new Error(this, loginError);
                        TabContentLayout.Children.Add(_userControl);
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in OnShowLoginUIByType: " + ex.Message);
                LogManager.Instance.Log("Error in OnShowLoginUIByType: " + ex.Message, Utils.LogLevel.ERROR);
            }
        }
        /// <summary>
        /// Empties LoginContainerView's children; the timer and fields are left as they are.
        /// </summary>
        public void Dispose()
        {
            try
            {
                LoginContainerView.Children.Clear();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in Dispose: " + ex.Message);
                LogManager.Instance.Log("Error in Dispose: " + ex.Message, Utils.LogLevel.ERROR);
            }
        }
    }
}
