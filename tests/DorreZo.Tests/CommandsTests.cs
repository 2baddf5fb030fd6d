using System;
using System.Reflection;
using System.Threading;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Service;
using DorreZo.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorreZo.Tests
{
    /// <summary>
    /// B9: CommandsService's poll (the method its loop calls); B10: CommandOperationManager.ExecuteCommands.
    /// The plan and design fetches end in continuations that name WPF types; under Mono such a
    /// failure in an async void method ends the runner unless a context catches it.
    /// </summary>
    public class CommandsTests : JobTestBase
    {
        private const string PlanTemplate = "db_mediaplanbychannelidmachineget";

        public CommandsTests()
        {
            MachineLocalPreferenceManager.Instance.MachineName = "PLAYER-1";
            // The channel and application ids are what the plan request must carry.
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { ChannelId = 9, MachineApplicationId = 42 });
            // Running a command reports status, so the tests can wait on this request.
            Reply("UpdatePlayerStatus", "{\"Status\": true}");
        }

        private static void GetCommand()
        {
            // Bound to the private method by name, so renaming it fails here only at run time.
            typeof(CommandsService).GetMethod("GetCommand", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(CommandsService.Instance, null);
        }

        [Fact]
        public void PolledCommandIsAcknowledgedAndRun()
        {
            Reply("db_getmachinecommands", "{\"DB_GetMachineCommandsResult\":[\"Screenshot\"]}");
            Reply("UpdateMachineCommand", "{}");

            GetCommand();

            // The status report comes after the command has run, so it marks the end of the poll.
            WaitUntil(() => Sent("UpdatePlayerStatus").Count > 0);
            Assert.Contains("\"machineName\":\"PLAYER-1\"", Sent("db_getmachinecommands")[0].Body);
            JObject acknowledgement = JObject.Parse(Assert.Single(Sent("UpdateMachineCommand")).Body);
            Assert.Equal("PLAYER-1", (string)acknowledgement["MachineName"]);
            Assert.Equal("Screenshot", (string)acknowledgement["CommandType"]);
            Assert.True((bool)acknowledgement["Status"]);
        }

        [Fact]
        public void OnTheFirstRunCommandsAreOnlyAcknowledged()
        {
            PlayerApp.Instance.IsFirstRun = true;
            Reply("db_getmachinecommands", "{\"DB_GetMachineCommandsResult\":[\"screenshot\"]}");
            Reply("UpdateMachineCommand", "{}");

            GetCommand();

            WaitUntil(() => !PlayerApp.Instance.IsFirstRun);
            // Gives a late status report time to arrive before asserting that none came.
            Thread.Sleep(500);
            Assert.Single(Sent("UpdateMachineCommand"));
            Assert.Empty(Sent("UpdatePlayerStatus"));
        }

        [Fact]
        public void AnAcknowledgementThatCannotBeSentReadsAsNotSent()
        {
            Backend.Dispose();

            Assert.False(WcfClient.Instance.UpdateMachineCommand("PLAYER-1", "screenshot", true).Result);
        }

        [Fact]
        public void MediaPlanChangesFetchThePlanOfTheStoredConfig()
        {
            CatchingSyncContext.Run(() => CommandOperationManager.Instance.ExecuteCommands("mediaplanchange"));
            // Waiting for the first request before the second command keeps the two apart, so
            // index 1 is the urgent one.
            WaitUntil(() => Sent(PlanTemplate).Count == 1);
            Assert.False(PlayerApp.Instance.IsMediaPlanUrgentChange);

            CatchingSyncContext.Run(() => CommandOperationManager.Instance.ExecuteCommands("mediaplanchangeurgent"));
            WaitUntil(() => Sent(PlanTemplate).Count == 2);
            Assert.True(PlayerApp.Instance.IsMediaPlanUrgentChange);
            JObject request = JObject.Parse(Sent(PlanTemplate)[1].Body);
            Assert.Equal(9, (int)request["channelId"]);
            Assert.Equal(42, (int)request["machineApplicationId"]);
        }

        [Fact]
        public void WidgetChangeRestartsTheDesignsServiceWithAForcedRefresh()
        {
            // Without a channel the service's fetch returns before its WPF continuation: that
            // runs on the service's own thread, where nothing can catch its failure under Mono.
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig());
            try
            {
                CommandOperationManager.Instance.ExecuteCommands("widgetchange");

                var thread = (Thread)typeof(ScreenDesignsService).GetField("serviceThread", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(ScreenDesignsService.Instance);
                Assert.True(ScreenDesignsService.Instance.IS_FORCE_WIDGET_REFRESH);
                Assert.True(thread != null && thread.IsAlive);
            }
            finally
            {
                // In finally so the service thread is ended even when an assert fails.
                ScreenDesignsService.Instance.StopService();
            }
        }

        [Fact]
        public void TheSameCommandWithinASecondIsIgnored()
        {
            CommandOperationManager.Instance.ExecuteCommands("screenshot");
            // Sent at once after the first, well inside the second.
            CommandOperationManager.Instance.ExecuteCommands("screenshot");

            WaitUntil(() => Sent("UpdatePlayerStatus").Count > 0);
            // Gives a second report time to arrive, so the single one shows the repeat was
            // dropped.
            Thread.Sleep(500);
            Assert.Single(Sent("UpdatePlayerStatus"));
        }
    }
}
