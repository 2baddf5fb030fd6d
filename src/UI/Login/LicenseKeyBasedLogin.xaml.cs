/*
 * License-key login form bound to a LoginFrom model and prefilled with the stored machine name.
 * ValidateLicenceKey rejects an empty or placeholder key and requires a network connection. A key
 * equal to the stored machine name starts the player directly; any other key is sent to the
 * listener as a MachineSSO whose MachineName is the key. License_TextChanged copies every edit
 * into the model and keeps the error text current.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorreZo.Models.RequestData;
using DorreZo.Models.ResponseData;
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Utils;

namespace DorreZo.UI.Login
{
    /// <summary>
    /// License key based login UX.
    /// </summary>
    public partial class LicenseKeyBasedLogin : UserControl
    {
        #region Private Members
            private ILogin _iLogin;
            /// <summary>
            /// Serves as the DataContext, so setting ErrorText updates the message on screen.
            /// </summary>
            private Listener.PropertyChangeListener.LoginFrom _loginForm = new Listener.PropertyChangeListener.LoginFrom();
        #endregion

        #region Ctor
        public LicenseKeyBasedLogin(ILogin login)
        {
            InitializeComponent();

            _iLogin = login;

            // Bind the UI
            this.DataContext = _loginForm;
            // show the prefilled machinename.

            string machinename = MachineLocalPreferenceManager.Instance.MachineName != null ? MachineLocalPreferenceManager.Instance.MachineName : "";
            // Both the model and the box are set, so the model matches the shown text before any
            // edit.
            _loginForm.License = machinename;
            License.Text = machinename;

            // Puts the caret after the prefilled text and gives the box keyboard focus, so typing
            // can start at once.
            License.Focus();
            License.Select(License.Text.Length, 0);
            Keyboard.Focus(License);
        }
        #endregion

        #region validate Licence Key
        /// <summary>
        /// Validate licence key
        /// </summary>
        public void ValidateLicenceKey()
        {
            // The literal "LICENSE#" is rejected the same way as an empty key.
            if (string.IsNullOrEmpty(_loginForm.License) || _loginForm.License == "LICENSE#")
            {
                _loginForm.ErrorText = "Please enter the license key.";
            }
            else if (!NetworkUtils.IsNetworkConnected())
            {
                _loginForm.ErrorText = "Ensure that the network is connected.";
            }
            else
            {
                // This compares the key before spaces are removed, so "AB 12" against a stored
                // "AB12" takes the request path below.
                if (_loginForm.License == MachineLocalPreferenceManager.Instance.MachineName)
                {
                    _loginForm.ErrorText = "";
                    // continue with the current metrics and tell player to start pulling the content
                    AppRootContainer.Instance.StartPlayer(null, false, true);
                }
                else
                {
                    if (_iLogin != null)
                    {
                        // The loader is shown here but not hidden by this method; StopLoader is
                        // public for that.
                        loader.Visibility = Visibility.Visible;
                        _loginForm.ErrorText = "";

                        // Prepare the login request from the machine name using the license key
                        MachineSSO machineSSO = new MachineSSO();
                        // Only spaces are removed, e.g. "AB 12 CD" becomes "AB12CD"; tabs and
                        // other characters are kept.
                        machineSSO.MachineName = _loginForm.License.Replace(" ", "");
                        machineSSO.LoginType = "LICENSE_KEY_BASED_LOGIN";
                        _iLogin.OnPlayerLicenseInfo(machineSSO);
                    }
                }
                
            }
            return;
        }
        #endregion

        #region Show loader
        /// <summary>
        /// Hide the loader.
        /// </summary>
        public void StopLoader()
        {
            this.loader.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Show the loader.
        /// </summary>
        public void StartLoader()
        {
            this.loader.Visibility = Visibility.Visible;
        }
        #endregion

        #region Handle B2B login
        /// <summary>
        /// Show the B2B login UI.
        /// </summary>
        private void B2BBasedLogin_Tapped(object sender, MouseButtonEventArgs e)
        {
            if (_iLogin != null)
            {
                // Goes back to the sign-in form of the selected tab.
                _iLogin.OnShowLoginUIByType("B2B_GOOGLE_LOGIN", null);
            }
        }
        #endregion

        /// <summary>
        /// Runs on every edit: an empty box shows the prompt, and any other text clears the earlier
        /// error, including the network message.
        /// </summary>
        private void License_TextChanged(object sender, TextChangedEventArgs e)
        {
            _loginForm.License = License.Text;
            if (string.IsNullOrEmpty(_loginForm.License))
            {
                _loginForm.ErrorText = "Please enter the license key.";
            }
            else
            {
                _loginForm.ErrorText = "";
            }
        }
    }
}
