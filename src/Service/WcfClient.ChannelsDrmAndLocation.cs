/*
 * Fetches channel, DRM, service-hour and store data from a remote JSON service; every method
 * follows the same path. Each builds an anonymous request body, posts it through MakePostRequest
 * under an endpoint name, then unwraps one result property with Json.NET. Every failure is
 * reported as null: a null response, any "IsError" key, or a missing or null result property.
 * Exceptions from the post or from deserialization are not caught here.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Diagnostics;
using DorreZo.Manager;
using Newtonsoft.Json;

namespace DorreZo.Service
{
    public partial class WcfClient
    {
        /// <summary>
        /// Elements come back untyped, so object entries arrive as Json.NET tokens that callers
        /// must read by property name.
        /// </summary>
        public async Task<List<Object>> GetCustomerChannels(double authToken, int customerID)
        {
            Trace.WriteLine("GetCustomerChannels invoked");
            LogManager.Instance.Log("GetCustomerChannels invoked");

            dynamic requestBody = new
            {
                AuthToken = authToken,
                CustomerID = customerID
            };

            JsonObject json = await MakePostRequest("media_getchannelsbycustomer", requestBody);

            // The null test must come first so ContainsKey is never called on a null response; the
            // mere presence of "IsError" rejects the reply whatever its value.
            if (json != null && !json.ContainsKey("IsError") && json.ContainsKey("Media_GetChannelsByCustomerResult") && json["Media_GetChannelsByCustomerResult"] != null)
            {
                // The result node is turned back into JSON text with ToString and parsed again
                // into the target type.
                List<Object> result = JsonConvert.DeserializeObject<List<Object>>(json["Media_GetChannelsByCustomerResult"].ToString());
                return result;
            }
            else
            {
                return null;
            }
        }

        public async Task<object> GetDBDrmInfoByMedia(double authToken, long mediaID)
        {
            Trace.WriteLine("GetDBDrmInfoByMachine invoked");
            LogManager.Instance.Log("GetDBDrmInfoByMachine invoked");

            dynamic requestBody = new
            {
                AuthToken = authToken,
                MediaID = mediaID
            };

            JsonObject json = await MakePostRequest("db_getdrminfobymedia", requestBody);

            if (json != null && !json.ContainsKey("IsError") && json.ContainsKey("DB_GetDRMInfoByMediaIDResult") && json["DB_GetDRMInfoByMediaIDResult"] != null)
            {
                // Deserializing to object yields a Json.NET token (object, array or value) rather
                // than a typed model, so callers must check its shape.
                var result = JsonConvert.DeserializeObject<object>(json["DB_GetDRMInfoByMediaIDResult"].ToString());
                return result;
            }
            else
            {
                return null;
            }
        }

        public async Task<object> GetLocationServiceHour(double authToken, int locationID)
        {
            Trace.WriteLine("GetLocationServiceHour invoked");
            LogManager.Instance.Log("GetLocationServiceHour invoked");

            dynamic requestBody = new
            {
                AuthToken = authToken,
                LocationID = locationID
            };

            JsonObject json = await MakePostRequest("location_locationservicehoursget", requestBody);

            if (json != null && !json.ContainsKey("IsError") && json.ContainsKey("Location_LocationServiceHoursGetResult") && json["Location_LocationServiceHoursGetResult"] != null)
            {
                var result = JsonConvert.DeserializeObject<object>(json["Location_LocationServiceHoursGetResult"].ToString());
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the other calls this one sends no auth token and is keyed only by machine name.
        /// </summary>
        public async Task<List<string>> GetStoreInfo(string machineName)
        {
            Trace.WriteLine("GetStoreInfo invoked");
            LogManager.Instance.Log("GetStoreInfo invoked");

            dynamic requestBody = new
            {
                MachineName = machineName
            };

            JsonObject json = await MakePostRequest("media_getlocation", requestBody);

            if (json != null && !json.ContainsKey("IsError") && json.ContainsKey("Media_GetLocationResult") && json["Media_GetLocationResult"] != null)
            {
                // The result must be a JSON array; any other shape makes Json.NET throw instead of
                // this method returning null.
                var result = JsonConvert.DeserializeObject<List<string>>(json["Media_GetLocationResult"].ToString());
                return result;
            }
            else
            {
                return null;
            }
        }
    }
}
