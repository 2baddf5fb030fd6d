/*
 * Azure AD B2C sign-in control: a mouse-up on the AzureB2CLogin element shows the loader, opens an
 * MSAL prompt that forces a fresh login, validates the returned access token into claims, and asks
 * LoginManager for a machine license using the same token. A license with no error goes to
 * ILogin.OnPlayerLicenseInfo; errors go to ILogin.OnDisplayError. Most failure paths then remove
 * the first cached MSAL account. Only the ILogin constructor hooks the click, so a control built
 * with the parameterless one never starts a sign-in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using DorreZo.Models.RequestData;
using DorreZo.Models.ResponseData;
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Utils;
using Microsoft.Identity.Client;
using System.Linq;
using DorreZo.Models;

namespace DorreZo.UI.Login
{
    /// <summary>
    /// Interaction logic for B2CBasedLogin.xaml
    /// </summary>
    public partial class B2CBasedLogin : UserControl
    {
        #region Private Members
        /// <summary>
        /// Set only by the ILogin constructor; it stays null with the parameterless one, which is
        /// why every callback checks it first.
        /// </summary>
        private readonly ILogin _iLogin;
        /// <summary>
        /// Claims from the last token that passed validation, sent along with each error; still
        /// null when the failure comes before validation.
        /// </summary>
        private SSOClaimDTO _ssoClaim = null;
        /// <summary>
        /// Static, so the last interactive result is shared by every instance of this control.
        /// </summary>
        private static AuthenticationResult _authResult;
        #endregion

        #region Ctor       
        public B2CBasedLogin()
        {
            
            InitializeComponent();            
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so AzureB2CLogin exists before the
        /// handler is attached.
        /// </summary>
        public B2CBasedLogin(ILogin iLogin) : this()
        {
            _iLogin = iLogin;
            this.AzureB2CLogin.MouseUp += OnAzureB2CLogin;
        }
        #endregion

        #region Azure B2C login
        /// <summary>
        /// A field initializer, so the scope is built from PlayerApp.B2CClientAppID before any
        /// constructor body runs.
        /// </summary>
        readonly string[] scopes = new string[] { string.Format("https://garvevioomnib2c.onmicrosoft.com/{0}/User.Read", PlayerApp.B2CClientAppID) };

        /// <summary>
        /// Prompt.ForceLogin makes the user sign in again even when an account is cached.
        /// ConfigureAwait(false) lets these continuations run off the UI thread, so this method
        /// touches no UI.
        /// </summary>
        private static async Task<string> SignInUserAndGetTokenUsingMSAL(string[] scopes)
        {            
            var app = LoginManager.B2CClientApp;
            var accounts = await app.GetAccountsAsync().ConfigureAwait(false);
            var firstAccount = accounts.FirstOrDefault();

            // The full result is kept in the static field; only the access token goes back to the
            // caller.
            _authResult = await app.AcquireTokenInteractive(scopes).WithPrompt(Prompt.ForceLogin).ExecuteAsync().ConfigureAwait(false);
            return _authResult.AccessToken;
        }

        /// <summary>
        /// Removes the first cached account from the MSAL client. It is async void, so callers
        /// continue at once without waiting. An MsalException is reported with its message but no
        /// claims beyond those already held.
        /// </summary>
        private async void SignOut()
        {
            var app = LoginManager.B2CClientApp;
            var accounts = await app.GetAccountsAsync().ConfigureAwait(false);
            var firstAccount = accounts.FirstOrDefault();

            try
            {
                await app.RemoveAsync(firstAccount).ConfigureAwait(false);
                Application.Current.Dispatcher.Invoke(delegate
                {
                });
            }
            catch (MsalException ex)
            {
                if (_iLogin != null)
                {
                    _iLogin.OnDisplayError("Error signing-out user: " + ex.Message, _ssoClaim);
                }
            }
        }

        /// <summary>
        /// Every failure path below shows an error and signs out. The general catch stops the
        /// loader here; on the other paths the login container stops it when it shows the error or
        /// has handled the player config.
        /// </summary>
        private async void OnAzureB2CLogin(object sender, MouseButtonEventArgs mouseEventArgs)
        {
            // Start the progress bar.
            StartLoader();
            // With no listener there is nowhere to report to, so it returns before the prompt is
            // opened.
            if (_iLogin == null) return;
            try
            {
                // Awaited without ConfigureAwait, so the rest of the handler resumes on the UI
                // thread, where the listener callbacks update the UI.
                var token = await SignInUserAndGetTokenUsingMSAL(scopes);
                if (!string.IsNullOrWhiteSpace(token))
                {
                    try
                    {
                        // Validates against an issuer built from B2CTenantID and the audience
                        // B2CClientAppID; any throw here or in the license call lands in the inner
                        // catch and is shown as ERROR_GET_LICENSE_BY_SSO.
                        _ssoClaim = LoginManager.ValidatedToken(token, string.Format("https://garvevioomnib2c.b2clogin.com/{0}/v2.0/", LoginManager.B2CTenantID), LoginManager.B2CClientAppID, false, string.Empty);
                        // The access token itself is sent as AuthCode, tagged as an AzureB2C
                        // request.
                        MachineSSO machineSSOResult = await LoginManager.GetMachineLicense(new MachineSSORequest() { SSOType = SSOType.AzureB2C, AuthCode = token });

                        // A non-blank ErrorMessage is a refusal from the license call, shown to
                        // the user as-is.
                        if (!String.IsNullOrWhiteSpace(machineSSOResult.ErrorMessage))
                        {
                            // Error while authentication                            
                            if (_iLogin != null)
                            {
                                _iLogin.OnDisplayError(machineSSOResult.ErrorMessage, _ssoClaim);
                            }
                        }
                        else
                        {                            
                            // Tags the result so the listener can tell this sign-in apart from the
                            // LICENSE_KEY_BASED_LOGIN path.
                            machineSSOResult.LoginType = "B2C_BASED_LOGIN";

                            _iLogin.OnPlayerLicenseInfo(machineSSOResult);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("OnAzureB2CLogin:: Error in OnAzureB2CLogin:: " + ex.Message);
                        LogManager.Instance.Log("OnAzureB2CLogin:: Error in OnAzureB2CLogin:: " + ex.Message, 1);
                        if (_iLogin != null)
                        {
                            _iLogin.OnDisplayError("ERROR_GET_LICENSE_BY_SSO", _ssoClaim);
                        }
                        SignOut();
                    }
                }
                else                            
                {
                    if (_iLogin != null)
                    {
                        // A blank token is treated like a failed token request.
                        _iLogin.OnDisplayError("ERROR_GET_B2C_TOKEN", _ssoClaim);
                    }
                    SignOut();
                }
            }
            catch (MsalUiRequiredException ex)
            {
                System.Diagnostics.Trace.WriteLine("OnAzureB2CLogin:: Error in OnAzureB2CLogin:: " + ex.Message);
                LogManager.Instance.Log("OnAzureB2CLogin:: Error in OnAzureB2CLogin:: " + ex.Message, 1);
                if (_iLogin != null)
                {
                    _iLogin.OnDisplayError("ERROR_GET_B2C_TOKEN", _ssoClaim);
                }
                SignOut();
            }
            catch (Exception ex)
            {
                // Only this path stops the loader itself.
                StopLoader();
                // A match on the error code, or on the text compared in lower case, is shown as
                // USER_NOT_EXIST_IN_OMNI. Any other exception is only traced and logged, with no
                // message shown.
                if (ex.Message.Contains("AADB2C99002") || ex.Message.ToLower().Contains("user does not exist"))
                {
                    if (_iLogin != null)
                    {
                        _iLogin.OnDisplayError("USER_NOT_EXIST_IN_OMNI", _ssoClaim);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("OnAzureB2CLogin::Exception: " + ex.Message);
                    LogManager.Instance.Log("OnAzureB2CLogin::Exception: " + ex.Message, 1);
                }
                SignOut();
            }
        }

        #endregion

        #region Show loader
        /// <summary>
        /// Hide the loader.
        /// </summary>
        public void StopLoader()
        {
            this.AzureB2CLogin.IsEnabled = true;
            this.AzureB2CLogin.Opacity = 1;
            this.loader.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Show the loader.
        /// </summary>
        public void StartLoader()
        {
            // Disabling and dimming the button to half opacity stops a second sign-in from
            // starting while one is in progress; StopLoader undoes all three settings.
            this.AzureB2CLogin.IsEnabled = false;
            this.AzureB2CLogin.Opacity = 0.5;
            this.loader.Visibility = Visibility.Visible;
        }
        #endregion
    }
}
