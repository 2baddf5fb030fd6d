using System.IO;
using DorreZo.Service;
using Xunit;

namespace DorreZo.Tests
{
    /// <summary>WcfClient's GET call, which no job calls yet.</summary>
    public class ServicesWcfClientTests : JobTestBase
    {
        [Fact]
        public void PlayerNameIsFetchedFromTheServerWithTheQueryString()
        {
            // No file is served yet, so the call is expected to return null.
            Assert.Null(WcfClient.Instance.GetPlayerNameBYSNandMAC("sn=S1&mac=02FC00000001"));

            File.WriteAllText(Path.Combine(DataFolder, "updates", "GetPlayerName.ashx"), "PLAYER-7");
            Assert.Equal("PLAYER-7", WcfClient.Instance.GetPlayerNameBYSNandMAC("sn=S1&mac=02FC00000001"));
            // Index 1 is the second call, and its path keeps the query string as given.
            Assert.Equal("/GetPlayerName.ashx?sn=S1&mac=02FC00000001", Backend.Requests[1].Path);
        }
    }
}
