using System;
using System.Reflection;
using System.Threading;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Service;
using DorreZo.Utils;
using Xunit;

namespace DorreZo.Tests
{
    public class MediaPlanUpdateTests : JobTestBase
    {
        private const string ConfigsTemplate = "db_getplayerconfigsbymachine";
        private const string PlanTemplate = "db_mediaplanbychannelidmachineget";

        public MediaPlanUpdateTests()
        {
            // The machine name is expected in the config and location request bodies.
            MachineLocalPreferenceManager.Instance.MachineName = "PLAYER-1";
        }

        /// <summary>Calls one of the private methods that the service loop calls.</summary>
        private static void RunLoopStep(string method)
        {
            typeof(MediaPlanUpdateService).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(MediaPlanUpdateService.Instance, null);
        }

        [Fact]
        public void LoopSavesPlayerConfigMachineLocationAndWeather()
        {
            // ContentType null fetches no plan: the plan's continuation names WPF types (see MediaPlanIsRequestedForTheConfigsChannel).
            Reply(ConfigsTemplate, "{\"DB_GetPlayerConfigsByMachineResult\": [{\"MachineApplicationId\": 31, \"ChannelId\": 7, \"ChannelName\": \"Lobby\", \"ContentType\": null}]}");
            Reply("db_getmachinelocation", "{\"DB_GetMachineLocationResult\": {\"LocationID\": 12, \"Country\": \"NO\", \"Zip\": \"0150\"}}");
            Reply("GetWeatherData", "{\"WeatherData\": {\"Current\": {\"Temperature\": {\"tempValue\": 12}}}}");

            // The two private loop steps are called directly, once each, without starting the
            // loop.
            RunLoopStep("GetPlayerConfig");
            RunLoopStep("GetMachineLocation");

            // The steps save their results later, so the test waits for both the weather and the
            // config.
            WaitUntil(() => PlayerApp.Instance.WeatherDataInfo != null && FileUtils.Instance.GetPlayerConfig() != null);
            PlayerConfig config = FileUtils.Instance.GetPlayerConfig();
            Assert.Equal(new object[] { 31, 7, "Lobby" }, new object[] { config.MachineApplicationId, config.ChannelId, config.ChannelName });
            Assert.Equal(12, FileUtils.Instance.GetMachineLocation().LocationID);
            Assert.Equal(12, PlayerApp.Instance.WeatherDataInfo.Current.Temperature.tempValue);
            Assert.Contains("\"MachineName\":\"PLAYER-1\"", Sent(ConfigsTemplate)[0].Body);
            Assert.Contains("\"machineName\":\"PLAYER-1\"", Sent("db_getmachinelocation")[0].Body);
            // The weather request uses the Country and Zip of the saved machine location.
            Assert.Contains("\"Country\":\"NO\",\"Zip\":\"0150\"", Sent("GetWeatherData")[0].Body);
            // ContentType is null, so no plan is requested.
            Assert.Empty(Sent(PlanTemplate));
        }

        /// <summary>
        /// Under Mono the plan's continuation (filter, download queue, media_plan.txt) cannot run, as
        /// it names Application and PlayerActivity; what the job produces before it is the request.
        /// </summary>
        [Fact]
        public void MediaPlanIsRequestedForTheConfigsChannel()
        {
            Reply(PlanTemplate, "{\"DB_MediaPlanByChannelIdMachineGetResult\": [{\"MediaID\": 5, \"FileName\": \"clip.mp4\", \"FileSize\": 4, \"IsExistsOnServer\": true}]}");

            // The plan's continuation names WPF types; it is run under CatchingSyncContext, and
            // only the request is checked.
            CatchingSyncContext.Run(() => MediaPlanUpdateService.Instance.GetMediaPlan(new PlayerConfig { MachineApplicationId = 31, ChannelId = 7, ContentType = "V" }));

            WaitUntil(() => Sent(PlanTemplate).Count > 0);
            // The request carries the ChannelId and MachineApplicationId of the config passed in.
            Assert.Contains("\"channelId\":7,\"machineApplicationId\":31", Sent(PlanTemplate)[0].Body);
        }

        [Fact]
        public void AFailedConfigRequestKeepsThePlayerConfig()
        {
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { ChannelId = 7 });

            // No reply is set, so the config request fails.
            RunLoopStep("GetPlayerConfig");

            WaitUntil(() => Sent(ConfigsTemplate).Count > 0);
            // The wait gives a wrong overwrite or delete time to show before the file is checked.
            Thread.Sleep(500);
            Assert.Equal(7, FileUtils.Instance.GetPlayerConfig().ChannelId);
        }

        [Fact]
        public void AFailedWeatherRequestGivesNoWeather()
        {
            // No reply is set for GetWeatherData, so the call fails and gives null.
            Assert.Null(WcfClient.Instance.GetWeatherData("NO", "0150").Result);
        }

        [Fact]
        public void EmptyConfigListDeletesThePlayerConfig()
        {
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { ChannelId = 7 });
            // An empty list from the server deletes the saved config instead of keeping the old
            // one.
            Reply(ConfigsTemplate, "{\"DB_GetPlayerConfigsByMachineResult\": []}");

            RunLoopStep("GetPlayerConfig");

            WaitUntil(() => FileUtils.Instance.GetPlayerConfig() == null);
        }
    }
}
