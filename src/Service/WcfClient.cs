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
    public partial class WcfClient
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
        /// of being thrown, as is a non-success status in the default mode, so callers that index
        /// a specific key get no value for it.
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

                    // In the default mode a non-success status gives the same {'IsError': true}
                    // as a failed request, which every caller checks for.
                    if (!isOnlySuccessStatusCodeReturn)
                    {
                        if (response.IsSuccessStatusCode)
                        {

                            resultString = await response.Content.ReadAsStringAsync();
                        }
                        else
                        {
                            resultString = "{'IsError': true}";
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
        /// thread freezes the UI until the request completes. A relative url is resolved against the
        /// base address and the query string is appended. On failure, a non-success status
        /// included, it returns null instead of throwing.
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
                    var requestUri = new Uri(url + "?" + queryString, UriKind.RelativeOrAbsolute);
                    var response = client.GetAsync(requestUri).Result;
                    response.EnsureSuccessStatusCode();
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


        public async Task<bool> SendOMHeartBeatScreen(string machineName, string screenData)
        {
            var response = await MakePostRequest("UpdatePlayerStatus",
                new MachineActiveScreenRequest()
                {
                    machineName = machineName,
                    screenData = screenData
                });

            // A failed request or a reply without the key gives false.
            return response != null && response.ContainsKey("Status") && (bool)response["Status"];
        }




        public async Task<bool> MachineAssetsSave(object assets)
        {
            var response = await MakePostRequest("MachineAssetsSave", assets);

            return (bool)response["Success"];
        }



        public async Task<object> GetWeatherData(string country, string zip)
        {
            var response = await MakePostRequest("GetWeatherData", new { Country = country, Zip = zip });

            // A failed request or a reply without the key gives null.
            return response != null && response.ContainsKey("WeatherData") ? response["WeatherData"] : null;
        }

        public string GetPlayerNameBYSNandMAC(string snMACQueryString)
        {
            Trace.WriteLine("GetPlayerNameBYSNandMAC invoked");
            // This invocation message is logged at Error severity.
            LogManager.Instance.Log("GetPlayerNameBYSNandMAC invoked", Constant.Severity.Error);
            return MakeGetRequest("GetPlayerName.ashx", snMACQueryString);
        }



        public async Task<bool> UpdateMachineCommand(string machineName, string commandType, bool status)
        {
            // Only the HTTP status decides the result, because the call runs in status-only mode;
            // a failed request carries no SUCCESS key and gives false.
            var response = await MakePostRequest("UpdateMachineCommand", new { MachineName = machineName, CommandType = commandType, Status = status }, true);

            return response.ContainsKey("SUCCESS") && (bool)response["SUCCESS"];
        }

        #endregion

        #region post api calls

        #endregion

        #endregion
    } //end class
}
