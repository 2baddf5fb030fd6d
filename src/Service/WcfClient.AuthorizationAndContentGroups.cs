/*
 * Three asynchronous service calls share one pattern: each posts an anonymous parameter object to
 * a named endpoint through MakePostRequest and awaits a JsonObject. The call succeeds only if the
 * response is non-null, has no "IsError" key and has the endpoint's result key; otherwise a
 * fallback value is returned. Each call is logged to Trace and LogManager first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RestSharp;
using DorreZo.Manager;

using Newtonsoft.Json;
using RestSharp.Authenticators;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Net.Http;
using System.IdentityModel.Tokens.Jwt;

namespace DorreZo.Service
{
    public partial class WcfClient
    {
        public async Task<bool> AuthenticateChannel(int channelID,string password)
        {
            System.Diagnostics.Trace.WriteLine("AuthenticateChannel invoked");
            LogManager.Instance.Log("AuthenticateChannel invoked", 1);
            dynamic parms = new { ChannelID = channelID, Password = password };
            // Because parms is dynamic, this call is bound at runtime and its task is held as
            // dynamic; the awaited result is converted to JsonObject at runtime.
            dynamic responseT = MakePostRequest("db_authenticatechannel", parms);
            JsonObject response = await responseT;
            // The mere presence of "IsError" counts as failure, whatever its value. A failed call
            // and a server answer of false both return false.
            if (response != null && response.ContainsKey("IsError") == false && response.ContainsKey("DB_AuthenticateChannelResult"))
            {
                return (bool)response["DB_AuthenticateChannelResult"];
            } else
            {
                return false;
            }
        }

        public async Task<double> AuthorizeDefault(string base64AppKey)
        {
            System.Diagnostics.Trace.WriteLine("AuthorizeDefault invoked");
            LogManager.Instance.Log("AuthorizeDefault invoked", 1);
            dynamic parms = new { AppKey = base64AppKey };
            dynamic responseT = MakePostRequest("db_authorizedefault", parms);
            JsonObject response = await responseT;
            if (response != null && response.ContainsKey("IsError") == false && response.ContainsKey("DB_AuthorizeDefaultResult"))
            {
                // A failure returns 0, so a genuine result of 0 cannot be told apart from a
                // failure.
                return (double)response["DB_AuthorizeDefaultResult"];
            }
            else
            {
                return 0;
            }
        }

        public async Task<List<Object>> GetContentGroups(double authToken, int customerID)
        {
            Trace.WriteLine("GetContentGroups invoked");
            LogManager.Instance.Log("GetContentGroups invoked", 1);
            // SchemaName is fixed to "CONTENTGROUP", so this departments endpoint is queried for
            // content groups only.
            dynamic parms = new { AuthToken = authToken, CustomerID = customerID, SchemaName = "CONTENTGROUP" };
            dynamic responseT = MakePostRequest("media_departmentsgetbycustomer", parms);
            JsonObject response = await responseT;
            if (response != null && response.ContainsKey("IsError") == false && response.ContainsKey("Media_DepartmentsGetByCustomerResult") && response["Media_DepartmentsGetByCustomerResult"] != null)
            {
                // The result node is turned back into JSON text, then parsed by Json.NET; with
                // Object elements, each item comes back as a Json.NET token such as JObject.
                string objStr = response["Media_DepartmentsGetByCustomerResult"].ToString();
                List<Object> returnObjStr = JsonConvert.DeserializeObject<List<Object>>(objStr);
                
                return returnObjStr;
            }
            else
            {
                // Callers get null rather than an empty list and must check for it.
                return null;
            }
        }

    }


} //end of root namespace
