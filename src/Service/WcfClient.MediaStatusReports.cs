/*
 * Sends media download, playback and plan-file status reports to a remote service. Each method
 * logs its invocation to Trace and LogManager, wraps its arguments in an anonymous object and
 * posts it through MakePostRequest under a fixed endpoint name. The three bool methods count a
 * call as successful only when a JsonObject comes back without an IsError key.
 * ReportMediaFilesPlayStatus awaits the post but discards its result.
 */
using DorreZo.Manager;
using DorreZo.Models;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DorreZo.Service
{
    public partial class WcfClient
    {
        public async Task<bool> ReportMediaDownloadFileStatus(double authToken, MediaFileStatus mediaFileStatusDTO)
        {
            Trace.WriteLine("ReportMediaDownloadFileStatus invoked");
            LogManager.Instance.Log("ReportMediaDownloadFileStatus invoked", 1);
            // Because param is dynamic, the MakePostRequest call is bound at runtime, and its
            // result is converted to JsonObject on assignment.
            dynamic param = new { authToken = authToken, mediaFileStatusDTO = mediaFileStatusDTO };
            JsonObject callResult = await MakePostRequest("db_reportmediafilestatus", param);
            // A null result and a response containing IsError both give false; IsError is tested
            // by presence only, so even an IsError of false counts as failure.
            return (callResult != null && !callResult.ContainsKey("IsError"));
        }

        public async Task<bool> ReportMediaFilePlayedStatusList(double authToken, List<MediaFileStatus> mediaFileStatusDTOs)
        {
            Trace.WriteLine("ReportMediaFilePlayedStatusList invoked");
            LogManager.Instance.Log("ReportMediaFilePlayedStatusList invoked", 1);
            dynamic param = new { authToken = authToken, mediaFileStatusDTOs = mediaFileStatusDTOs };
            // Success means MakePostRequest returned a JsonObject without IsError; an empty list is
            // still sent as-is.
            JsonObject callResult = await MakePostRequest("db_reportmediafileplaystatus", param);
            return (callResult != null && !callResult.ContainsKey("IsError"));
        }

        public async Task<bool> ReportMediaPlanFilesStatus(int machineApplicationId, bool active, int totalFiles, int missingFiles)
        {
            Trace.WriteLine("ReportMediaPlanFilesStatus invoked");
            LogManager.Instance.Log("ReportMediaPlanFilesStatus invoked", 1);
            // The file counts are passed through unchanged, with no range check here.
            dynamic param = new { machineApplicationId = machineApplicationId, active = active, totalFiles = totalFiles, missingFiles = missingFiles };
            JsonObject callResult = await MakePostRequest("db_reportmediaplanfilesstatus", param);
            return (callResult != null && !callResult.ContainsKey("IsError"));
        }

        public async Task ReportMediaFilesPlayStatus(int machineApplicationId, DateTime startTime, DateTime endTime, int mediaId, int mediaBlockId, int playBlockId, int channelId)
        {
            Trace.WriteLine("ReportMediaFilesPlayStatus invoked");
            LogManager.Instance.Log("ReportMediaFilesPlayStatus invoked", 1);
            dynamic param = new
            {
                machineApplicationId = machineApplicationId,
                startTime = startTime,
                endTime = endTime,
                mediaId = mediaId,
                mediaBlockId = mediaBlockId,
                playBlockId = playBlockId,
                channelId = channelId
            };
            // The response is ignored, so the caller learns of a problem only if MakePostRequest
            // throws.
            await MakePostRequest("db_reportmediafilesplaystatus", param);
        }
    }
}
