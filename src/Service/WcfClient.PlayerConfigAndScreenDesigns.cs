/*
 * Fetches player configurations for a machine, screen designs for a channel or a play block, and a
 * latitude and longitude for a country and postal code. Each method builds an anonymous parameter
 * object and posts it through MakePostRequest under an operation name. It then reads one named
 * result key from the returned JSON object and deserializes list results into dynamic elements. A
 * missing response gives null, but each method treats error flags differently.
 */
using Microsoft.Identity.Client;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DorreZo.Manager;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace DorreZo.Service
{
    public partial class WcfClient
    {
        public async Task<List<dynamic>> GetPlayerConfigsByMachine(string machineName, string machineIp)
        {
            Trace.WriteLine("GetPlayerConfigsByMachine invoked");
            LogManager.Instance.Log("GetPlayerConfigsByMachine invoked", 1);

            // The anonymous object is handed to MakePostRequest together with the operation name.
            dynamic parameter = new
            {
                MachineName = machineName,
                MachineIP = machineIp
            };

            JsonObject json = await MakePostRequest("db_getplayerconfigsbymachine", parameter);

            // The null check runs before the IsError check, so a response whose result value is
            // null returns null even if it also carries an error flag.
            if (json == null || (json.ContainsKey("DB_GetPlayerConfigsByMachineResult") && json["DB_GetPlayerConfigsByMachineResult"] == null))
            {
                return null;
            }

            List<dynamic> playerConfigs = new List<dynamic>();
            // An error response yields a one-item list whose element has Error set to true, so
            // callers can tell an error apart from a null result.
            if (json.ContainsKey("IsError"))
                playerConfigs = JsonConvert.DeserializeObject<List<dynamic>>("[{'Error': true}]");
            else
                playerConfigs = JsonConvert.DeserializeObject<List<dynamic>>(json["DB_GetPlayerConfigsByMachineResult"].ToString());
            
            return playerConfigs;
        }

        public async Task<List<dynamic>> GetScreenDesignByChannel(double authToken, int channelID)
        {
            Trace.WriteLine("GetScreenDesignByChannel invoked");
            LogManager.Instance.Log("GetScreenDesignByChannel invoked", 1);

            dynamic parameter = new
            {
                AuthToken = authToken,
                ChannelID = channelID
            };

            JsonObject json = await MakePostRequest("media_getscreendesignsbychannel", parameter);

            // Here an error flag, a missing key and a null value all give null, unlike
            // GetPlayerConfigsByMachine, which returns an error marker.
            if (json == null || json.ContainsKey("IsError") || json.ContainsKey("Media_GetScreenDesignsByChannelResult") == false || json["Media_GetScreenDesignsByChannelResult"] == null)            
                return null;

            // The result token is turned back into text with ToString and parsed again into a list
            // of dynamic elements.
            List<dynamic> designs = JsonConvert.DeserializeObject<List<dynamic>>(json["Media_GetScreenDesignsByChannelResult"].ToString());

            return designs;
        }

        private async Task<List<dynamic>> GetScreenDesigns(double authToken, int playblockId)
        {
            Trace.WriteLine("GetScreenDesigns invoked");
            LogManager.Instance.Log("GetScreenDesigns invoked", 1);

            dynamic parameter = new
            {
                AuthToken = authToken,
                PlayBlockID = playblockId
            };

            JsonObject json = await MakePostRequest("media_getscreendesigns", parameter);

            // There is no IsError check here, so only a missing or null result key yields null.
            if (json == null || json.ContainsKey("Media_GetScreenDesignsResult") == false || json["Media_GetScreenDesignsResult"] == null)          
                return null;

            List<dynamic> designs = JsonConvert.DeserializeObject<List<dynamic>>(json["Media_GetScreenDesignsResult"].ToString());

            return designs;
        }

        private async Task<dynamic> GetLatLongFromLocation(string country, string zip)
        {
            try
            {
                // Only country and zip are supplied, and the other address fields are sent as
                // empty strings.
                dynamic parameter = new
                {
                    Address = "",
                    City = "",
                    Country = country,
                    State = "",
                    Zip = zip
                };
                JsonObject json = await MakePostRequest("getlatlongfromaddress", parameter);

                if (json == null || json["Content_GetLatLonFromAddressResult"] == null)
                    return null;

                // The raw result token is returned without deserializing, so its shape is left to
                // the caller.
                return json["Content_GetLatLonFromAddressResult"];

            }
            catch (Exception ex)
            {
                // Exceptions from the request are only written to the trace output, and the method
                // then falls through to return null.
                Trace.WriteLine("GetPlaylist Exception - " + ex.Message);
            }

            return null;
        }

    }
}
