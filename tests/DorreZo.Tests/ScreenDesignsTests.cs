using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Service;
using DorreZo.Utils;
using Xunit;

namespace DorreZo.Tests
{
    public class ScreenDesignsTests : JobTestBase
    {
        private const string DesignsTemplate = "media_getscreendesignsbychannel";

        [Fact]
        public void WidgetSettingsHoldingMarkupStayInsideTheirScript()
        {
            var design = new ScreenDesign { ContainerID = "w_1", SubContainerID = "wt_html15", WidgetTypeID = "html",
                JsonString = "{\"Html\": \"<p>Today's menu</p><script src='https://cdn.example/ticker.js'></script>\"}" };

            string html = File.ReadAllText(new WidgetManager().GetWidgetHtmlFile(new List<ScreenDesign> { design }));

            // One script element in the head and one for the widget.
            Assert.Equal(2, Regex.Matches(html, "</script>").Count);
            Assert.Contains("<div id='w_1'", html);
            Assert.Contains("Today\\u0027s menu", html);
        }

        /// <summary>
        /// Under Mono the fetch's continuation (skipping globalchannel/nrktv, filling
        /// PlayerApp.ScreenDesigns) cannot run, as it names Application and PlayerActivity; what the
        /// job produces before it is the request for the saved config's channel.
        /// </summary>
        [Fact]
        public void DesignsAreRequestedForTheConfigsChannel()
        {
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { MachineApplicationId = 31, ChannelId = 7 });
            MachineLocalPreferenceManager.Instance.AuthToken = 4711;
            Reply(DesignsTemplate, "{\"Media_GetScreenDesignsByChannelResult\": [{\"ID\": \"w_1\", \"WidgetTypeID\": \"clock\"}, {\"ID\": \"w_2\", \"WidgetTypeID\": \"nrktv\"}]}");

            // The private method that the service loop calls.
            MethodInfo fetch = typeof(ScreenDesignsService).GetMethod("GetScreenDesigns", BindingFlags.Instance | BindingFlags.NonPublic);
            CatchingSyncContext.Run(() => fetch.Invoke(ScreenDesignsService.Instance, null));

            WaitUntil(() => Sent(DesignsTemplate).Count > 0);
            Assert.Contains("\"AuthToken\":4711.0,\"ChannelID\":7", Sent(DesignsTemplate)[0].Body);
        }
    }
}
