/*
 * Wraps four service endpoints, each behind one async method that logs the call and posts its
 * arguments as an anonymous object through MakePostRequest. Each reads the dynamic response in the
 * same way: if it is non-null, has no IsError key and (in most methods) has the endpoint's result
 * key, the result value is converted to the method's return type. Otherwise the method returns
 * null or false.
 */
namespace DorreZo.Service
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using DorreZo.Manager;
    using DorreZo.Models;
    using RestSharp;
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.Windows;

    public partial class WcfClient
    {
        /// <summary>
        /// Get the Weather Information async.
        /// Mandatory input Parameters:
        ///     country: string,
        ///     zip: string
        /// </summary>
        public async System.Threading.Tasks.Task<object> GetWeatherInfo(string country, string zip)
        {
            // The log text says MachineAssetsSave, though the endpoint and result key are the
            // weather lookup; searches through the logs must match this text.
            Trace.WriteLine("MachineAssetsSave invoked");
            LogManager.Instance.Log("MachineAssetsSave invoked", 1);
            // The anonymous object's property names are taken from the parameter names, so
            // renaming a parameter changes the names in the request payload.
            dynamic jsonResponse = await this.MakePostRequest(
                "location_getweatherinfo",
                new { country, zip });
            // A null response, an IsError key, a missing result key or a null result all lead to
            // the same null return, so callers cannot tell a failure from an empty answer.
            if (jsonResponse != null && jsonResponse.ContainsKey("IsError") == false
                                  && jsonResponse.ContainsKey("Location_GetWeatherInfoResult") && jsonResponse["Location_GetWeatherInfoResult"] != null)
            {
                // The result is turned back into JSON text and parsed again; with the type object,
                // Json.NET gives back token objects such as JObject rather than a typed model.
                return JsonConvert.DeserializeObject<object>(jsonResponse["Location_GetWeatherInfoResult"].ToString());
            }
            return null;
        }

        public async System.Threading.Tasks.Task<bool> SaveMachineAssets(object assets)
        {
            Trace.WriteLine("GetPlayerConfigsByMachine invoked");
            LogManager.Instance.Log("GetPlayerConfigsByMachine invoked", 1);
            Trace.WriteLine("MachineAssetsSave invoked");
            dynamic jsonResponse = await this.MakePostRequest(
                "db_machineassetssave",
                new { assets });
            // Unlike the other lookups, the result value is not checked for null before the cast.
            if (jsonResponse != null && jsonResponse.ContainsKey("IsError") == false && jsonResponse.ContainsKey("DB_MachineAssetsSaveResult"))
            {
                // The cast on a dynamic value is resolved at run time, so it relies on the stored
                // value converting to bool.
                return (bool)jsonResponse["DB_MachineAssetsSaveResult"];
            }
            return false;
        }

        /// <summary>
        /// Get the Media Plan List Async
        /// Mandatory input parameters:
        ///     channelId: integer,
        ///     machineApplicationId: integer
        /// </summary>
        public async System.Threading.Tasks.Task<List<object>> MediaPlanByChannelIdMachineGet(int channelId, int machineApplicationId)
        {
            Trace.WriteLine("MediaPlanByChannelIdMachineGet invoked");
            LogManager.Instance.Log("MediaPlanByChannelIdMachineGet invoked", 1);
            dynamic jsonResponse = await this.MakePostRequest(
                "db_mediaplanbychannelidmachineget",
                new { channelId, machineApplicationId });
            // The same three conditions as the weather lookup; if any fails, the method returns
            // null, not an empty list.
            if (jsonResponse != null && jsonResponse.ContainsKey("IsError") == false
                                   && jsonResponse.ContainsKey("DB_MediaPlanByChannelIdMachineGetResult") && jsonResponse["DB_MediaPlanByChannelIdMachineGetResult"] != null)
            {
                // Each list element is left as a Json.NET token, because the element type is
                // object.
                return JsonConvert.DeserializeObject<List<object>>(jsonResponse["DB_MediaPlanByChannelIdMachineGetResult"].ToString());
            }
            return null;
        }

        /// <summary>
        /// Update Media Status/ Send media logs async
        /// Mandatory input parameters:
        ///     mediaFileStatusDTO: object,
        ///     authToken: double
        /// </summary>
        public async Task<bool> MediaStatusConsumerUpdateMediaStatusConvivaHandled(MediaFileStatus mediaFileStatusDTO, double authToken)
        {
            Trace.WriteLine("MediaStatusConsumerUpdateMediaStatusConvivaHandled invoked");
            LogManager.Instance.Log("MediaStatusConsumerUpdateMediaStatusConvivaHandled invoked", 1);
            dynamic jsonResponse = await this.MakePostRequest(
                "mediastatusconsumerupdatemediastatusconvivahandled",
                new { mediaFileStatusDTO, authToken });
            // Only the IsError key is checked here; the result key is read directly on the next
            // line.
            if (jsonResponse != null && jsonResponse.ContainsKey("IsError") == false)
            {
                return (bool)jsonResponse["MediaStatusConsumerUpdateMediaStatusConvivaHandledResult"];
            }
            return false;
        }
    }
}
