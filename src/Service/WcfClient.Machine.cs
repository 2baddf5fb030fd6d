/*
 * Wraps three machine-related server calls as async methods that follow one pattern: log the call,
 * pack the arguments into an anonymous object, post it with MakePostRequest under an endpoint
 * name, and unwrap one named field of the JSON reply. Each method returns null when the reply is
 * null, contains an IsError key, or lacks its result field or has it null. Callers must therefore
 * check for null rather than expect an exception.
 */
using Newtonsoft.Json;
using DorreZo.Manager;
using DorreZo.Models.RequestData;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DorreZo.Service
{
    /// <summary>
    /// This class is responsible for setting http endpoints of the DorreZoServer Api.
    /// </summary>
    public partial class WcfClient
    {
        #region Machine

        /// <summary>
        /// Returns the command list deserialized from DB_GetMachineCommandsResult; for example, a
        /// field holding the JSON array ["a","b"] yields a two-item list.
        /// </summary>
        public async Task<List<string>> GetMachineCommands(string machineName)
        {
            Trace.WriteLine("GetMachineCommands invoked");
            LogManager.Instance.Log("GetMachineCommands invoked");

            dynamic data = new
            {
                machineName = machineName
            };
            JsonObject result = await MakePostRequest("db_getmachinecommands", data);

            if (result != null)
            {
                // An IsError key rejects the reply even when the result field is present, and the
                // key-presence check runs before the indexer, so the indexer is only read for a
                // key known to exist.
                if (!result.ContainsKey("IsError") && result.ContainsKey("DB_GetMachineCommandsResult") && result["DB_GetMachineCommandsResult"] != null)
                {
                    return JsonConvert.DeserializeObject<List<string>>(result["DB_GetMachineCommandsResult"].ToString());
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the machine license by sso.
        /// </summary>
        /// <param name="machineSSO">The machine sso.</param>
        /// <returns>Task&lt;System.Object&gt;.</returns>
        public async Task<object> GetMachineLicenseBySSO(MachineSSORequest machineSSO)
        {
            Trace.WriteLine("GetMachineLicenseBySSO invoked");
            LogManager.Instance.Log("GetMachineLicenseBySSO invoked");

            dynamic data = new
            {
                machineSSO = machineSSO
            };
            JsonObject result = await MakePostRequest("db_machinelicencegetbysso", data);

            if (result != null)
            {
                if (!result.ContainsKey("IsError") && result.ContainsKey("DB_MachineLicenceGetBySSOResult") && result["DB_MachineLicenceGetBySSOResult"] != null)
                {
                    // Deserializing to object leaves the shape to the caller: Newtonsoft returns a
                    // JSON token such as a JObject or JArray, or a plain value, rather than a
                    // typed model.
                    return JsonConvert.DeserializeObject<object>(result["DB_MachineLicenceGetBySSOResult"].ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the machine location.
        /// </summary>
        /// <param name="machineName">Name of the machine.</param>
        /// <param name="machineIP">The machine ip.</param>
        /// <returns>Task&lt;System.Object&gt;.</returns>
        public async Task<object> GetMachineLocation(string machineName, string machineIP)
        {
            Trace.WriteLine("GetMachineLocation invoked");
            LogManager.Instance.Log("GetMachineLocation invoked");

            // Both name and IP go into the request as given; neither is checked for null before
            // posting.
            dynamic data = new
            {
                machineName = machineName,
                machineIP = machineIP
            };
            JsonObject result = await MakePostRequest("db_getmachinelocation", data);

            if (result != null)
            {
                if (!result.ContainsKey("IsError") && result.ContainsKey("DB_GetMachineLocationResult") && result["DB_GetMachineLocationResult"] != null)
                {
                    // As in the license lookup, the caller receives an untyped JSON token, not a
                    // typed location model.
                    return JsonConvert.DeserializeObject<object>(result["DB_GetMachineLocationResult"].ToString());
                }
            }
            return null;
        }

        #endregion
    }
}
