/*
 * Runs the Office 365 sign-in for the login screen and turns it into a machine license. A tap on
 * Office365Login shows the loader, gets a token interactively through the shared MSAL app from
 * LoginManager, reads the Graph "me" user, then tries a silent ".default" token. It validates the
 * chosen token and sends it to LoginManager.GetMachineLicense. The result or any error goes to the
 * ILogin listener passed to the constructor, and failures call SignOut. The static _authResult is
 * filled by the sign-in helper and read afterwards by the click handler.
 */
namespace DorreZo.UI.Login
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;


    using Listener;
    using Manager;
    using Microsoft.Graph;
    using Models.RequestData;

    using Utils;
    using DorreZo.Models;
    using DorreZo.UI.UIControls;
    using Microsoft.Identity.Client;
    using DorreZo.Models.ResponseData;

    /// <summary>
    /// Logika interakcji dla klasy B2BBasedLogin.xaml
    /// </summary>
    public partial class B2BBasedLogin : UserControl
    {

        /// <summary>
        /// Listener that receives errors, license results and requests to switch login UI. Every
        /// call on it is null-checked, and the Office 365 handler returns at once when it is null.
        /// </summary>
        private readonly ILogin _iLogin;
        /// <summary>
        /// Static, so it is shared by every instance of this control. It holds the last interactive
        /// result and is the fallback token when the silent request yields no usable result.
        /// </summary>
        private static AuthenticationResult _authResult;

        /// <summary>
        /// Claim from token validation, sent along with every error report. It stays null for
        /// errors raised before validation runs.
        /// </summary>
        SSOClaimDTO _ssoClaim = null;
        public B2BBasedLogin(ILogin login)
        {
            InitializeComponent();
            _iLogin = login;

            // The Office 365 tap is subscribed here in code on MouseUp.
            Office365Login.MouseUp += OnOffice365Login;
        }
          
        /// <summary>
        /// Asks the listener to show the license-key login UI, named by the
        /// "LICENSE_KEY_BASED_LOGIN" type string, with no extra data.
        /// </summary>
        private void LicenseBasedLogin_Tapped(object sender, MouseButtonEventArgs e) 
        {
            if (_iLogin != null)
            {
                _iLogin.OnShowLoginUIByType("LICENSE_KEY_BASED_LOGIN", null);
            }
        }

        /// <summary>
        /// Opens the interactive MSAL sign-in for the given scopes and keeps the whole result in
        /// _authResult. Only MsalUiRequiredException is caught and logged; other exceptions reach
        /// the caller's outer catch. ConfigureAwait(false) lets the continuation run off the UI
        /// thread.
        /// </summary>
        private static async Task<string> SignInUserAndGetTokenUsingMSAL(string[] scopes)
        {
            var app = LoginManager.B2BOffice365App;

            try
            {
                _authResult = await app.AcquireTokenInteractive(scopes).ExecuteAsync().ConfigureAwait(false);
            }
            catch (MsalUiRequiredException ex)
            {
                Trace.WriteLine("MsalUiRequiredException: " + ex.Message);
                DorreZo.Manager.LogManager.Instance.Log("MsalUiRequiredException: " + ex.Message, (int)LogManager.LOGLEVEL.LOGLEVEL_OFF);
            }

            return _authResult.AccessToken;
        }

        /// <summary>
        /// Declared async void, so callers start it and go on without waiting. It removes the first
        /// cached account from the shared MSAL app. An MsalException from the removal is reported
        /// through the listener with the current claim.
        /// </summary>
        async void SignOut()
        {
            var app = LoginManager.B2BOffice365App;

            var accounts = await app.GetAccountsAsync().ConfigureAwait(false);
            var firstAccount = accounts.FirstOrDefault();

            try
            {
                await app.RemoveAsync(firstAccount).ConfigureAwait(false);

                Application.Current.Dispatcher.Invoke(() =>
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



        private async void OnOffice365Login(object sender, MouseButtonEventArgs mouseEventArgs)
        {
            if (_iLogin == null) return;

            try
            {
                // The outer catch stops the loader here; on the other paths the login container
                // stops it when it shows the error or has handled the player config.
                StartLoader();

                // The sign-in for the bearer token fills _authResult as a side effect.
                System.Net.Http.HttpClient graphHttpClient = new System.Net.Http.HttpClient();
                // The interactive sign-in runs here, before the Graph client exists, and its
                // access token becomes the bearer header.
                graphHttpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("bearer", await SignInUserAndGetTokenUsingMSAL(new string[] { "user.read" }));
                // No authentication provider is given, so Graph requests rely on the bearer header
                // set on the HttpClient, against the base URL PlayerApp.MSGraphURL.
                GraphServiceClient
                    graphClient = new GraphServiceClient(graphHttpClient, null, PlayerApp.MSGraphURL);

                graphClient = await Task.FromResult(graphClient);
                // If this call fails, control goes to the outer catch, which stops the loader and
                // signs out.
                Microsoft.Graph.Models.User graphUser = await graphClient.Me.GetAsync();

                string accessToken = string.Empty;
                if (_authResult != null) 
                    accessToken = _authResult.AccessToken;
                
                // An empty or whitespace token skips licensing, reports "UNBLE_TO_GET_ACCESSTOKEN"
                // and signs out.
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    try
                    {
                        var app = LoginManager.B2BOffice365App;
                        AuthenticationResult defaultScopeAuthResult = null;
                        try
                        {
                            var accounts = await app.GetAccountsAsync();
                            // Silent request for the ".default" scope on the first cached account.
                            // A failure here is only logged, so the flow falls back to the
                            // interactive token.
                            defaultScopeAuthResult = await app.AcquireTokenSilent(new string[] { ".default" }, accounts.FirstOrDefault()).ExecuteAsync();
                        }
                        catch(Exception ex)
                        {
                            Trace.WriteLine("OnOffice365Login:: Error in OnOffice365Login:: " + ex.Message);
                            DorreZo.Manager.LogManager.Instance.Log("OnOffice365Login:: Error in OnOffice365Login:: " + ex.Message, (int)LogManager.LOGLEVEL.LOGLEVEL_OFF);
                        }

                        // The silent token is used only when its result has a non-blank IdToken.
                        // For example, a silent result with an empty IdToken falls back to the
                        // interactive access token.
                        if (defaultScopeAuthResult != null && !string.IsNullOrWhiteSpace(defaultScopeAuthResult.IdToken))
                        {
                            accessToken = defaultScopeAuthResult.AccessToken;
                        }
                        else
                        {
                            accessToken = _authResult.AccessToken;
                        }
                         

                        // Validation against B2BClientAppID with the "Office365" label. The claim
                        // is kept for later error reports, and an exception here goes to the inner
                        // catch below.
                        _ssoClaim = LoginManager.ValidatedToken(accessToken, null, LoginManager.B2BClientAppID, true, "Office365");

                        var machineSSORequest = new MachineSSORequest();
                        machineSSORequest.SSOType = SSOType.Office365;
                        // The access token itself travels in the AuthCode field of the license
                        // request.
                        machineSSORequest.AuthCode = accessToken;

                        var machineSSOResult = await LoginManager.GetMachineLicense(machineSSORequest);

                        // A server error message is shown as it is, the user is signed out, and
                        // the method returns before LoginType is set.
                        if (!string.IsNullOrWhiteSpace(machineSSOResult.ErrorMessage))
                        {
                            if (_iLogin != null) 
                            {
                                _iLogin.OnDisplayError(machineSSOResult.ErrorMessage, _ssoClaim);
                            }

                            SignOut();

                            return;
                        }

                        // Tags the result as an Office 365 B2B login before the listener handles
                        // the license.
                        machineSSOResult.LoginType = "B2B_OFFICE365_LOGIN";

                        if (_iLogin != null) _iLogin.OnPlayerLicenseInfo(machineSSOResult);
                    }
                    catch (Exception ex)
                    {
                        // Any exception during validation or the license request ends in the
                        // generic "ERROR_GET_LICENSE_BY_SSO" message and a sign-out.
                        Trace.WriteLine("OnOffice365Login:: Error in OnOffice365Login:: " + ex.Message);
                        DorreZo.Manager.LogManager.Instance.Log("OnOffice365Login:: Error in OnOffice365Login:: " + ex.Message, (int)LogManager.LOGLEVEL.LOGLEVEL_OFF);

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
                        _iLogin.OnDisplayError("UNBLE_TO_GET_ACCESSTOKEN", _ssoClaim);
                    }

                    SignOut();
                }

            }
            catch (Exception e)
            {
                StopLoader();

                // The error text is matched on the code "AADB2C99002" or, ignoring case, on "user
                // does not exist", and shown as "USER_NOT_EXIST_IN_OMNI". Other errors are only
                // logged, not shown. Both paths sign out.
                if (e.Message.Contains("AADB2C99002") || e.Message.ToLower().Contains("user does not exist"))
                {
                    if (_iLogin != null) 
                    {
                        _iLogin.OnDisplayError("USER_NOT_EXIST_IN_OMNI", _ssoClaim);
                    }
                }
                else
                {
                    Trace.WriteLine("OnAzureB2CLogin::Exception: " + e.Message);
                    DorreZo.Manager.LogManager.Instance.Log("OnAzureB2CLogin::Exception: " + e.Message, (int)LogManager.LOGLEVEL.LOGLEVEL_OFF);
                }

                SignOut();
            }
        }

        /// <summary>
        /// Reverses StartLoader: the button is enabled again at full opacity and the loader is
        /// hidden.
        /// </summary>
        public void StopLoader()
        {
            Office365Login.IsEnabled = true;
            Office365Login.Opacity = 1.0;
            loader.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Disables the Office 365 button so a second tap cannot start another sign-in while one
        /// runs, dims it to half opacity and shows the loader.
        /// </summary>
        public void StartLoader()
        {
            Office365Login.IsEnabled = false;
            Office365Login.Opacity = 0.5;
            loader.Visibility = Visibility.Visible;
        }
    }
}
