/*
 * Supports sign-in for the player. It lazily builds and caches two MSAL public client
 * applications, one for a B2B authority and one for an Azure AD B2C authority. It asks the service
 * for a machine license through WcfClient and reads identity claims out of ID tokens.
 * ValidatedToken and GetMachineLicense report problems as short codes in an ErrorMessage field
 * instead of throwing. GetErrorMessage turns those codes into display text, and
 * GetLoginTypeIconURI turns the login type strings from ValidatedToken into icons. All members are
 * static, so the cached clients are shared by every caller.
 */
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using DorreZo.Models;
using DorreZo.Models.RequestData;
using DorreZo.Models.ResponseData;
using DorreZo.Properties;
using DorreZo.Service;
using DorreZo.Utils;
using System;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;


namespace DorreZo.Manager
{
    public class LoginManager
    {
        public static string B2CTenantID => PlayerApp.B2CTenantID;
        public static string B2CClientAppID => PlayerApp.B2CClientAppID;
        public static string B2BClientAppID => PlayerApp.B2BClientAppID;
        /// <summary>
        /// Each of these constants holds its own name as its value, so it reads the same whether it
        /// is compared in code or stored as text.
        /// </summary>
        public const string USER_BASED_LOGIN = "USER_BASED_LOGIN";
        public const string LICENSE_KEY_BASED_LOGIN = "LICENSE_KEY_BASED_LOGIN";
        public const string B2C_BASED_LOGIN = "B2C_BASED_LOGIN";
        public const string B2B_OFFICE365_LOGIN = "B2B_OFFICE365_LOGIN";
        public const string B2B_GOOGLE_LOGIN = "B2B_GOOGLE_LOGIN";
        public const string SHOW_LOGIN_ERROR = "SHOW_LOGIN_ERROR";

        /// <summary>
        /// Both fields stay null until the matching property is first read. After that, each holds
        /// one MSAL client for the rest of the process, so that client's in-memory token cache is
        /// reused.
        /// </summary>
        static Microsoft.Identity.Client.IPublicClientApplication _b2bOffice365App;
        static Microsoft.Identity.Client.IPublicClientApplication _b2cClientApp;

        public static IPublicClientApplication B2BOffice365App
        {
            get
            {
                if (_b2bOffice365App == null)
                {
                    // Built once from the B2B client ID. Passing true validates the authority, and
                    // the log callback sends MSAL messages at Warning or above to Trace without
                    // personal data.
                    _b2bOffice365App = PublicClientApplicationBuilder.Create(PlayerApp.B2BClientAppID)
                        .WithAuthority(PlayerApp.B2BAuthority, true)
                        .WithLogging((level, message, containsPii) => {
                            Trace.WriteLine($"MSAL: {level} {message} ");
                        }, Microsoft.Identity.Client.LogLevel.Warning, enablePiiLogging: false, enableDefaultPlatformLogging: true)
                        .Build();
                }
                return _b2bOffice365App;
            }
        }

        public static IPublicClientApplication B2CClientApp
        {
            get
            {
                if (_b2cClientApp == null)
                {
                    // Built once with the B2C authority and a fixed native-client redirect URI.
                    // Its log callback is empty, so nothing reaches Trace, though default platform
                    // logging stays enabled.
                    _b2cClientApp = PublicClientApplicationBuilder.Create(PlayerApp.B2CClientAppID)
                        .WithB2CAuthority(PlayerApp.B2CAuthority)
                        .WithRedirectUri("https://playerb2c.b2clogin.example/oauth2/nativeclient")
                        .WithLogging((level, message, containsPii) => {
                        }, Microsoft.Identity.Client.LogLevel.Warning, enablePiiLogging: false, enableDefaultPlatformLogging: true)
                        .Build();
                }
                return _b2cClientApp;
            }
        }

        /// <summary>
        /// Stamps the caller's request with this machine's MAC and serial number, sends it to the
        /// service and deserializes the returned text into a MachineSSO. Failures come back as
        /// ErrorMessage ERROR_GET_LICENSE_BY_SSO rather than as exceptions.
        /// </summary>
        public static async Task<MachineSSO> GetMachineLicense(MachineSSORequest machineSSO)
        {
            MachineSSO machineSSOResult = new MachineSSO();
            if (machineSSO != null)
            {
                // These overwrite any MAC and SN the caller set, so the request object is changed
                // as a side effect.
                machineSSO.MAC = NetworkUtils.UniqueMAC;
                machineSSO.SN = MachineUtils.SerialNO;
                // Awaiting the continuation, not just the service call, makes sure the lambda has
                // finished setting machineSSOResult before it is returned.
                await WcfClient.Instance.GetMachineLicenseBySSO(machineSSO).ContinueWith(
                    (task) =>
                    {
                        // IsFaulted is tested first, so task.Result is not read from a faulted
                        // task. A faulted call and a null reply both end in the error code.
                        if (!task.IsFaulted && task.Result != null)
                        {
                            try
                            {
                                machineSSOResult = Utility.DeserializeObject<MachineSSO>(task.Result);
                            }
                            catch (Exception ex)
                            {
                                // Deserialization errors go to both Trace and LogManager at level
                                // 1 and then get the same code as a failed call.
                                Trace.WriteLine("GetMachineLicense:: Error in GetMachineLicense:: " + ex.Message);

                                LogManager.Instance.Log("GetMachineLicense:: Error in GetMachineLicense:: " + ex.Message, 1);

                                machineSSOResult.ErrorMessage = "ERROR_GET_LICENSE_BY_SSO";
                            }
                        }
                        else
                        {
                            machineSSOResult.ErrorMessage = "ERROR_GET_LICENSE_BY_SSO";
                        }
                    });
            }
            // A null request skips the call and returns an empty MachineSSO with no ErrorMessage
            // set.
            return machineSSOResult;
        }

        /// <summary>
        /// Reads the claims of a JWT ID token into an SSOClaimDTO after comparing its issuer and
        /// audience with the given values. The issuer test is skipped when isBypassIssuer is true.
        /// Problems come back in ErrorMessage as INVALID_ISSUER, INVALID_AUDIENCE or the text of
        /// any exception raised.
        /// </summary>
        public static SSOClaimDTO ValidatedToken(string idToken, string issuer, string audience, bool isBypassIssuer = false, string loginType = null)
        {
            SSOClaimDTO result = new SSOClaimDTO();
            try
            {
                // ReadToken only parses the token's parts. If the result is not a
                // JwtSecurityToken, the cast gives null, the claim lookups below throw, and the
                // catch turns that into an error message.
                JwtSecurityToken tokenS = new JwtSecurityTokenHandler().ReadToken(idToken) as JwtSecurityToken;
                int epochDateTime = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                // Only the first iss claim is compared, by exact case-sensitive equality. A token
                // with no iss claim fails unless the test is bypassed.
                if (isBypassIssuer || (tokenS.Claims.Any(claim => claim.Type == "iss") && tokenS.Claims.First(claim => claim.Type == "iss").Value == issuer))
                {
                    // The audience test is never bypassed. Only the first aud claim is compared,
                    // so a token listing several audiences passes only when the expected one comes
                    // first.
                    if (tokenS.Claims.Any(claim => claim.Type == "aud") && tokenS.Claims.First(claim => claim.Type == "aud").Value == audience)
                    {
                        // An explicit loginType wins. Otherwise it comes from the idp claim; for
                        // example, idp "gmail.com" gives "Google". Any other or missing idp leaves
                        // LoginType unassigned.
                        if (string.IsNullOrWhiteSpace(loginType))
                        {
                            string identityProvider = tokenS.Claims.Any(claim => claim.Type == "idp") ? tokenS.Claims.First(claim => claim.Type == "idp").Value : string.Empty;
                            if (identityProvider == "live.com")
                            {
                                result.LoginType = "Office365";
                            }
                            else if (identityProvider == "facebook.com")
                            {
                                result.LoginType = "Facebook";
                            }
                            else if (identityProvider == "gmail.com")
                            {
                                result.LoginType = "Google";
                            }
                        }
                        else
                        {
                            result.LoginType = loginType;
                        }

                        // Each field takes the first claim of that type, or an empty string when
                        // the token has none.
                        result.ExternalGuidID = tokenS.Claims.Any(claim => claim.Type == "oid") ? tokenS.Claims.First(claim => claim.Type == "oid").Value : string.Empty;
                        result.FullName = tokenS.Claims.Any(claim => claim.Type == "name") ? tokenS.Claims.First(claim => claim.Type == "name").Value : string.Empty;
                        result.FirstName = tokenS.Claims.Any(claim => claim.Type == "given_name") ? tokenS.Claims.First(claim => claim.Type == "given_name").Value : string.Empty;
                        result.LastName = tokenS.Claims.Any(claim => claim.Type == "family_name") ? tokenS.Claims.First(claim => claim.Type == "family_name").Value : string.Empty;
                        result.Email = tokenS.Claims.Any(claim => claim.Type == "emails") ? tokenS.Claims.First(claim => claim.Type == "emails").Value : string.Empty;
                        // When the emails claim is missing or blank, preferred_username is used as
                        // the email.
                        if (string.IsNullOrWhiteSpace(result.Email))
                        {
                            result.Email = tokenS.Claims.Any(claim => claim.Type == "preferred_username") ? tokenS.Claims.First(claim => claim.Type == "preferred_username").Value : string.Empty;
                        }
                    }
                    else
                    {
                        result.ErrorMessage = "INVALID_AUDIENCE";
                    }
                }
                else
                {
                    result.ErrorMessage = "INVALID_ISSUER";
                }

            }
            catch (Exception exception)
            {
                // This covers unparsable tokens and a null token. The exception text has no case
                // in GetErrorMessage, so it is shown as is.
                result.ErrorMessage = exception.Message ?? "INVALID_TOKEN";
            }
            return result;
        }

        /// <summary>
        /// Returns the bundled image for a login type by exact, case-sensitive match; the first
        /// three values are the ones ValidatedToken derives from idp. Any other value, including
        /// null, gives null.
        /// </summary>
        public static BitmapImage GetLoginTypeIconURI(string loginType)
        {
            if (loginType == "Google")
            {
                return Utility.GetImageFromName("google_icon.png");
            }
            else if (loginType == "Office365")
            {
                return Utility.GetImageFromName("office365_icon.png");
            }
            else if (loginType == "Facebook")
            {
                return Utility.GetImageFromName("facebook_icon.png");
            }
            else if (loginType == "License")
            {
                return Utility.GetImageFromName("license_icon.png");
            }
            else if (loginType == "Dorrezo")
            {
                return Utility.GetImageFromName("omnicast.png");
            }
            return null;
        }

        /// <summary>
        /// Turns an error code from this class or the service into a message for the user. A code
        /// with no case, such as an exception's text, is returned unchanged, and null gives null.
        /// </summary>
        public static string GetErrorMessage(string error)
        {
            string errorMessage = string.Empty;
            switch (error)
            {
                case "INSUFFICIENT_PERMISSIONS":
                    errorMessage = "Error in getting player license due to insufficient permissions.";
                    break;
                case "USER_NOT_HAVE_ANYGROUP":
                case "USER_TRIALPERIOD_EXPIRED":
                case "INACTIVE_USER":
                    errorMessage = "Not allowed to login OMNI.";
                    break;
                case "UNBLE_TO_GET_USER_INFO":
                    errorMessage = "Unable to get user information.";
                    break;
                case "UNBLE_TO_GET_ACCESSTOKEN":
                    errorMessage = "Unable to get access token.";
                    break;
                case "UNBLE_TO_GET_AUTHCODE":
                    errorMessage = "Unable to get auth code from Office365 or Azure B2C.";
                    break;
                case "UNABLE_TO_GET_AUTHTOKEN_FROM_OMNI":
                    errorMessage = "Unable to get auth token from OMNI.";
                    break;
                case "UNBLE_TO_GET_RESPONSE_FROM_OMNISERVER":
                    errorMessage = "Unable to get response from OMNI Server.";
                    break;
                case "UNABLE_TO_GET_GROUPMAPPER_FROM_OMNI":
                    errorMessage = "Unable to get group mapper from OMNI.";
                    break;
                case "UNBLE_TO_GET_ACCESSTOKEN_FROM_REFRESHTOKEN":
                    errorMessage = "Unable to get access token from Office365.";
                    break;
                case "TOKEN_EXPIRED":
                    errorMessage = "Login expired. Kindly login again.";
                    break;
                case "INVALID_AUDIENCE":
                    errorMessage = "Invalid token audience.";
                    break;
                case "INVALID_ISSUER":
                    errorMessage = "Invalid token issuer.";
                    break;
                case "INVALID_TOKEN":
                    errorMessage = "Invalid token.";
                    break;
                case "ERROR_GET_LICENSE_BY_SSO":
                    errorMessage = "Unable to get license key from OMNI";
                    break;
                case "ERROR_GET_B2C_TOKEN":
                    errorMessage = "Unable to get access token from Azure B2C.";
                    break;
                case "USER_NOT_EXIST_IN_OMNI":
                    errorMessage = "Need a valid user or license key to continue.\n Contact your admin or signup";
                    break;
                case "UNABLE_TO_CREATE_LICENCE_KEY":
                    errorMessage = "Error in getting player license.\n Please try again.";
                    break;
                case "OMNICAST_NOT_ENABLED":
                    errorMessage = "Error in getting player license because DorreZo is not enabled in GarvevioOMNI.";
                    break;
                case "LICENSE_NOT_EXIST_IN_OMNI":
                    errorMessage = "Need a valid user or license key to continue.\n Contact your admin or signup";
                    break;
                default:
                    errorMessage = error;
                    break;
            }

            return errorMessage;
        }
    }
}
