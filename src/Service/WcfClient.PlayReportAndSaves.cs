/*
 * Sends player events and saved settings to the server. Each method packs its arguments into an
 * anonymous object and posts it with MakePostRequest to a named endpoint. ReportPlayItemPlayed
 * ignores the reply. The three save methods return false when the reply is null, contains an
 * "IsError" key or lacks the method's own result key; otherwise they return the value read from
 * that result key.
 */
using Microsoft.AspNet.SignalR.Client;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using DorreZo.Manager;
using DorreZo.Models.RequestData;
using DorreZo.Models.ResponseData;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;

using IO = System.IO;
using DorreZo.Models;

namespace DorreZo.Service
{
    public partial class WcfClient
    {
        public async Task ReportPlayItemPlayed(int machineApplicationId, DateTime startTime, DateTime endTime, int mediaId, int mediaBlockId, int playBlockId, int channelId)
        {

            Trace.WriteLine("ReportPlayItemPlayed invoked");
            LogManager.Instance.Log("ReportPlayItemPlayed invoked", 1);
            // The property names here, underscores included, become the field names in the posted
            // request, so renaming one changes what the server receives.
            dynamic request = new
            {
                MachineApplicationID = machineApplicationId,
                StartTime = startTime,
                EndTime = endTime,
                MediaID = mediaId,
                MediaBlock_ID = mediaBlockId,
                PlayBlock_ID = playBlockId,
                Channel_ID = channelId
            };
            await MakePostRequest("db_reportplayitemplayed2", request);
        }
        public async Task<bool> SaveChannel(double authToken, int machineapplicationID, int channelID)
        {
            Trace.WriteLine("SaveChannel invoked");
            dynamic request = new
            {
                AuthToken = authToken,
                MachineApplicationID = machineapplicationID,
                ChannelID = channelID
            };
            JsonObject json = await MakePostRequest("db_playerchannelsave", request);
            // Checking that the key exists before indexing keeps a missing result from throwing
            // and reports it as a failed save instead.
            if (json == null || json.ContainsKey("IsError") || !json.ContainsKey("DB_PlayerChannelSaveResult"))
                return false;
            // The unboxing cast needs the stored value to be exactly a long, or it throws
            // InvalidCastException; only a result of 1 gives true, so 0 or 2 give false.
            return ((long)json["DB_PlayerChannelSaveResult"] == 1);
        }

        public async Task<bool> SaveLogsToServer(double authToken, int machineID, List<PlayerLog> logs)
        {
            Trace.WriteLine("SaveLogsToServer invoked");
            LogManager.Instance.Log("SaveLogsToServer invoked", 1);

            dynamic request = new
            {
                authToken = authToken,
                MachineID = machineID,
                Logs = logs
            };
            JsonObject json = await MakePostRequest("saveplayerlogs", request, true);
            if (json == null || json.ContainsKey("IsError") || !json.ContainsKey("SUCCESS"))
                return false;
            // The cast throws if "SUCCESS" holds anything other than a boolean, such as a string
            // "true".
            return (bool)json["SUCCESS"];
        }


        public async Task<bool> SaveAttributeValue(double authToken, string machineName, int attributeTypeID, string attributeValue)
        {
            Trace.WriteLine("SaveAttributeValue invoked");

            dynamic request = new
            {
                authToken = authToken,
                machineID = machineName,
                AttributeTypeID = attributeTypeID,
                AttributeValue = attributeValue
            };
            JsonObject json = await MakePostRequest("db_attributes_save", request);
            if (json == null || json.ContainsKey("IsError") || !json.ContainsKey("DB_Attributes_SaveResult"))
                return false;
            return ((bool)json["DB_Attributes_SaveResult"]);
        }
    }
}
