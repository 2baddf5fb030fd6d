using Newtonsoft.Json;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.RequestData;
using DorreZo.Utils;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace DorreZo.Service
{
    /// <summary>
    /// Every backend operation goes through the same base URL and is distinguished only by its
    /// template header.
    /// </summary>
    public class WcfClient
    {
        private static WcfClient _instance;
        public static WcfClient Instance
        {
            get
            {
                // Lazy creation with no lock, so two threads arriving first at the same time could
                // each build an instance.
                if (_instance == null)
                {
                    _instance = new WcfClient();
                }
                return _instance;
            }
        }

        private readonly string SERVER_URL = PlayerApp.SERVICE_BASE_URL;

        #region http client

        /// <summary>
        /// Clearing the default headers first makes every call start from the same header set. The
        /// template header is added only when a value is given.
        /// </summary>
        public void ClientHeaderInfo(HttpClient client, string uriTemplate = null)
        {
            client.BaseAddress = new Uri(SERVER_URL);
            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrEmpty(uriTemplate))
                client.DefaultRequestHeaders.Add("db-uri-template", uriTemplate);
        }

        /// <summary>
        /// Central POST path for every operation: the server routes on the "db-uri-template"
        /// header, not on the URL, so every call posts to the same base address. A transport
        /// failure or an exception in parsing is logged and turned into {'IsError': true} instead
        /// of being thrown, so callers that index a specific key get no value for it.
        /// </summary>
        private async Task<JsonObject> MakePostRequest(string uriTemplate, object body = null, bool isOnlySuccessStatusCodeReturn = false)
        {
            // A new handler and HttpClient are created for each request and disposed afterwards.
            // UseDefaultCredentials sends the Windows identity of the process.
            var handler = new HttpClientHandler()
            {
                UseDefaultCredentials = true,
            };

            using (var client = new HttpClient(handler))
            {
                ClientHeaderInfo(client, uriTemplate);
                try
                {
                    string dataToBePosted = null;
                    if (body != null)
                    {
                        var settings = new Newtonsoft.Json.JsonSerializerSettings
                        {
                            DateFormatHandling = Newtonsoft.Json.DateFormatHandling.MicrosoftDateFormat
                        };

                        dataToBePosted = JsonConvert.SerializeObject(body, settings);
                    }


                    // When body is null, dataToBePosted stays null and is handed to StringContent
                    // as it stands, so every caller here passes a body.
                    var content = new StringContent(dataToBePosted, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(new Uri(SERVER_URL), content);

                    string resultString = null;

                    // In the default mode a non-success status leaves resultString empty.
                    // Deserializing "" gives null, so a caller that indexes the response then hits
                    // a null reference.
                    if (!isOnlySuccessStatusCodeReturn)
                    {
                        if (response.IsSuccessStatusCode)
                        {

                            resultString = await response.Content.ReadAsStringAsync();
                        }

                        if (resultString == null)
                            resultString = "";
                    }
                    else
                    {
                        // With isOnlySuccessStatusCode the response body is ignored and only the
                        // HTTP status is mapped to a SUCCESS flag. Callers that pass true must
                        // therefore read "SUCCESS" in upper case, not the server's own key.
                        if (response.IsSuccessStatusCode)
                        {
                            // Single-quoted JSON is accepted by Newtonsoft.Json, so this literal
                            // parses as written.
                            resultString = "{'SUCCESS': true}";
                        }
                        else
                        {
                            resultString = "{'SUCCESS': false}";
                        }
                    }




                    return JsonConvert.DeserializeObject<JsonObject>(resultString);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("MakePostRequest : Error in process post request :" + ex.Message);
                    LogManager.Instance.Log("MakePostRequest : Error in process post request :" + ex.Message, Constant.Severity.Error);
                    return JsonConvert.DeserializeObject<JsonObject>("{'IsError': true}");
                }
            }
        }

        /// <summary>
        /// This is a blocking GET. It waits synchronously on .Result, so calling it on the WPF UI
        /// thread freezes the UI until the request completes. On failure it returns null instead of
        /// throwing.
        /// </summary>
        private string MakeGetRequest(string url, string queryString)
        {
            var handler = new HttpClientHandler()
            {
                UseDefaultCredentials = true,
            };

            using (var client = new HttpClient(handler))
            {
                // Passing no template means the db-uri-template header is not added here.
                ClientHeaderInfo(client);
                try
                {
                    // Only url is requested, and queryString is not appended to it.
                    var requestUri = new Uri(url);
                    var response = client.GetAsync(requestUri).Result;
                    var awaiter = response.Content.ReadAsStringAsync().GetAwaiter();
                    return awaiter.GetResult();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("MakeGetRequest : Error in process get request :" + ex.Message);
                    LogManager.Instance.Log("MakeGetRequest : Error in process get request :" + ex.Message, Constant.Severity.Error);
                    return null;
                }
            }
        }
        #endregion

        #region api calls
        #region get api calls


        public async Task<double> AuthorizeDefault(string base64AppKey)
        {
            var response = await MakePostRequest("AuthenticatePlayer", new { key = base64AppKey });
            double authToken = 0;
            // After a failed request the response has no AuthToken key, so this index fails before
            // the JWT is read.
            var token = response["AuthToken"];
            var handler = new JwtSecurityTokenHandler();
            var tokenData = handler.ReadJwtToken(token.ToString());

            foreach (var claim in tokenData.Claims)
            {
                if (claim.Type == "unique_name")
                {
                    // If several unique_name claims are present, the last one wins.
                    authToken = Convert.ToDouble(claim.Value);
                }
            }
            return authToken;
        }



        public async Task<bool> SendOMHeartBeatScreen(string machineName, string screenData)
        {
            var response = await MakePostRequest("UpdatePlayerStatus",
                new MachineActiveScreenRequest()
                {
                    machineName = machineName,
                    screenData = screenData
                });

            // These direct casts assume the key exists and holds a boolean. A missing key or a
            // failed request gives an exception in the caller rather than false.
            return (bool)response["Status"];
        }




        public async Task<bool> MachineAssetsSave(object assets)
        {
            var response = await MakePostRequest("MachineAssetsSave", assets);

            return (bool)response["Success"];
        }



        public async Task<List<object>> GetPlayerConfigsByMachine(string machineName, string machineIp)
        {
            var response = await MakePostRequest("GetPlayerConfigsByMachine", new { MachineName = machineName, MachineIp = machineIp });

            // Collection casts succeed only if JsonObject produces a List<object> for JSON arrays.
            // An absent key gives null.
            var playerConfigs = (List<object>)response["playerConfigs"];

            return playerConfigs;
        }


        public async Task<List<object>> MediaPlanByChannelIdMachineGet(int channelId, int machineApplicationId)
        {
            var response = await MakePostRequest("MediaPlanByChannelIdMachineGet", new { ChannelId = channelId, MachineApplicationId = machineApplicationId });

            var mediaPlans = (List<object>)response["MediaPlans"];

            return mediaPlans;
        }

        public async Task<object> GetWeatherData(string country, string zip)
        {
            var response = await MakePostRequest("GetWeatherData", new { Country = country, Zip = zip });

            return response["WeatherData"];
        }

        public async Task ReportPlayItemPlayed(int machineApplicationId, DateTime startTime, DateTime endTime, int mediaId, int mediaBlockId, int playBlockId, int channelId)
        {
            var response = await MakePostRequest("ReportPlayItemPlayed",
                new
                {
                    MachineApplicationId = machineApplicationId,
                    StartTime = startTime,
                    EndTime = endTime,
                    MediaId = mediaId,
                    MediaBlockId = mediaBlockId,
                    PlayBlockId = playBlockId,
                    ChannelId = channelId
                });

            // The Success flag is read only so that its cast is checked; the value is then
            // discarded.
            var mediaPlans = (bool)response["Success"];
        }


        public async Task<bool> ReportMediaPlanFilesStatus(int machineApplicationId, bool active, int totalFiles, int missingFiles)
        {
            var response = await MakePostRequest("UpdateMediaPlanStatus",
                new
                {
                    MachineApplicationId = machineApplicationId,
                    Active = active,
                    TotalFiles = totalFiles,
                    MissingFiles = missingFiles
                });

            return (bool)response["Success"];
        }


        public async Task<List<object>> GetScreenDesigns(double authToken, int playblockId)
        {
            var response = await MakePostRequest("ScreenDesign_PlayBlock_Get",
                new
                {
                    authToken = authToken,
                    playblockID = playblockId
                });

            // This operation returns its designs under "playBlock", not under a key named after
            // designs.
            var screenDesigns = (List<object>)response["playBlock"];

            return screenDesigns;
        }

        public string GetPlayerNameBYSNandMAC(string snMACQueryString)
        {
            Trace.WriteLine("GetPlayerNameBYSNandMAC invoked");
            // This invocation message is logged at Error severity.
            LogManager.Instance.Log("GetPlayerNameBYSNandMAC invoked", Constant.Severity.Error);
            return MakeGetRequest("GetPlayerName.ashx", snMACQueryString);
        }



        public async Task<bool> AuthenticateChannel(int channelID, string password)
        {
            // The call is started first and awaited on the next line. Status-only mode means the
            // reply body is never read.
            var response = MakePostRequest("ChannelAccess_Login",
                new
                {
                    ChannelID = channelID,
                    Password = password
                }, true);

            var channel = await response;
            // The upper-case SUCCESS key matches the status-only mode selected above.
            bool success = (Boolean)channel["SUCCESS"];

            return success;
        }





        public async Task<object> GetMachineLocation(string machineName, string machineIP)
        {
            var response = await MakePostRequest("GetMachineLocation",
                new
                {
                    MachineName = machineName,
                    MachineIp = machineIP
                });

            return response["Location"];
        }

        public async Task<List<object>> GetCustomerChannels(double authToken, int customerID)
        {
            var response = await MakePostRequest("GetCustomerChannels",
                new
                {
                    authToken = authToken,
                    customerID = customerID
                });

            var customerChannels = (List<object>)response["customerChannels"];

            return customerChannels;
        }

        public async Task<List<object>> GetContentGroups(double authToken, int customerID)
        {
            var response = await MakePostRequest("GetContentGroups",
                new
                {
                    authToken = authToken,
                    customerID = customerID
                });

            var customerChannels = (List<object>)response["contentGroups"];

            return customerChannels;
        }





        public async Task<bool> SaveChannel(double authToken, int machineapplicationID, int channelID)
        {
            var response = await MakePostRequest("SaveChannel",
                new
                {
                    authToken = authToken,
                    machineapplicationID = machineapplicationID,
                    channelID = channelID,
                });

            // The key is lower-case "success" here, whereas several other operations use
            // "Success". The casing follows each operation's reply.
            return (bool)response["success"];
        }

        public async Task<List<object>> GetScreenDesignByChannel(double authToken, int channelID)
        {

            var response = await MakePostRequest("ScreenDesign_ChannelID_Get",
                new
                {
                    authToken = authToken,
                    channelID = channelID
                });

            var screenDesigns = (List<object>)response["playBlock"];

            return screenDesigns;
        }


        public async Task<Object> GetLocationServiceHour(double authToken, int locationID)
        {
            var response = await MakePostRequest("LocationServiceHour_LocationID_Get",
                new
                {
                    authToken = authToken,
                    locationID = locationID
                });

            var location = response["location"];

            return location;
        }

        public async Task<bool> SaveMachineAttribute(double authToken, string machineName, int attributeTypeID, string attributeValue)
        {
            var response = await MakePostRequest("SaveMachineAttribute",
                new
                {
                    authToken = authToken,
                    machineName = machineName,
                    AttributeTypeID = attributeTypeID,
                    AttributeValue = attributeValue,
                });

            return (bool)response["success"];
        }



        public async Task<bool> ReportMediaDownloadFileStatus(double authToken, MediaFileStatus mediaFileStatusDTO)
        {
            var response = await MakePostRequest("ReportMediaDownloadFileStatus",
                new
                {
                    authToken = authToken,
                    MachineName = mediaFileStatusDTO.machineName,
                    MediaID = mediaFileStatusDTO.mediaID,
                    FileName = mediaFileStatusDTO.fileName,
                    DownloadedDate = mediaFileStatusDTO.downloadedDate,
                    SyncStatusTypeID = mediaFileStatusDTO.syncStatusTypeID
                });

            return (bool)response["success"];
        }


        public async Task<object> GetMachineLicenseBySSO(MachineSSORequest machineSSO)
        {
            // The whole response object is returned, including {'IsError': true} on failure, so
            // the caller must inspect its keys.
            var response = await MakePostRequest("GetMachineLicenseBySSO", machineSSO);

            return response;
        }



        public async Task<bool> ReportMediaFilePlayedStatusList(double authToken, List<MediaFileStatus> mediaFileStatusDTOs)
        {
            var response = await MakePostRequest("ReportMediaFilesPlayedStatus",
                new
                {
                    authToken = authToken,
                    mediaFileStatusDTOs = mediaFileStatusDTOs
                });

            return (bool)response["success"];
        }




        public async Task<List<string>> GetMachineCommands(string machineName)
        {
            var response = await MakePostRequest("GetMachineCommands", new { MachineName = machineName });

            var commands = response["Commands"];

            // Commands must already be deserialized as List<string>, or this cast throws.
            return (List<string>)commands;
        }


        public async Task<object> GetDBDrmInfoByMachine(double authToken, long mediaID)
        {
            var response = await MakePostRequest("GetDBDrmInfoByMachine",
                new
                {
                    authToken = authToken,
                    MediaID = mediaID
                });

            var drmInfo = response["DBDrmInfoDTO"];

            return drmInfo;
        }

        public async Task<bool> UpdateMachineCommand(string machineName, string commandType, bool status)
        {
            // Only the HTTP status decides the result, because the call runs in status-only mode.
            var response = await MakePostRequest("UpdateMachineCommand", new { MachineName = machineName, CommandType = commandType, Status = status }, true);

            return (bool)response["SUCCESS"];
        }

        #endregion

        #region post api calls

        public async Task<bool> SaveLogsToServer(double authToken, int machineID, List<PlayerLog> logs)
        {

            var response = await MakePostRequest("SaveLogsToServer",
                new
                {
                    authToken = authToken,
                    machineID = machineID,
                    logs = logs
                });

            return (bool)response["success"];
        }

        #endregion

        #endregion
    } //end class
}
