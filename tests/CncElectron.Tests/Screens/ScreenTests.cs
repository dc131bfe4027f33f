/*
 * Checks the server-rendered pages of the shared main client. Each theory case fetches a page and
 * requires the Electron bridge script, the common layout script and the page's own script in its
 * HTML. It then looks for every marker in a pipe-separated list and finally fetches the page
 * script itself. A separate fact checks that the error page prints a request id.
 */
using System.Net;
using System.Net.Http;
using CncElectron.Tests.Fixture;
using Xunit;

namespace CncElectron.Tests.Screens
{
    [Collection("platform")]
    public class ScreenTests
    {
        private readonly PlatformFixture platform;

        public ScreenTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        /// <summary>
        /// Each page renders with the bridge script, the elements its script looks up, and its script served.
        /// </summary>
        [Theory]
        [InlineData("Login/Index", "/js/views/login/index.js", "id=\"login\"|id=\"nickName\"|id=\"userId\"|id=\"avatar\"|id=\"env\"|id=\"repair\"|id=\"os\"")]
        [InlineData("Start/Index", "/js/views/start/index.js", "id=\"step\"")]
        [InlineData("Hall/Index", "/js/views/hall/index.js", "id=\"rooms\"|id=\"version\"|id=\"pas\"|id=\"roomNo\"|id=\"password\"|id=\"quick\"|id=\"match\"|id=\"ready\"|id=\"replay\"|id=\"chat\"|id=\"net\"|id=\"update\"|id=\"active\"|id=\"user\"|id=\"msg\"")]
        [InlineData("Hall/Veranda", "/js/views/hall/veranda.js", "id=\"maps\"|id=\"model\"|id=\"key\"|id=\"sort\"|id=\"search\"|id=\"detail\"")]
        [InlineData("Modal/Index?code=304&msg=m", "/js/views/modal/index.js", "id=\"msg\"|id=\"action\"")]
        [InlineData("Modal/Normal", "/js/views/modal/normal.js", "id=\"soundVolume\"|id=\"voiceVolume\"|id=\"scoreVolume\"|id=\"save\"")]
        [InlineData("Modal/CreateRoom", "/js/views/modal/createroom.js", "id=\"gameRoomName\"|id=\"mode\"|id=\"map\"|id=\"create\"")]
        [InlineData("Modal/Setting", "/js/views/modal/setting.js", "translate-modal-content-script|resolving-select-ul-script|DownGameModal-script|/js/layouts/template.helper.js")]
        [InlineData("Modal/StartGame", "/js/views/modal/startgame.js", "id=\"accept\"|id=\"deny\"")]
        [InlineData("Modal/UpdateCheck", "/js/views/modal/updatecheck.js", "id=\"version\"|id=\"update\"|id=\"progress\"")]
        [InlineData("Modal/MapAdmin", "/js/views/modal/mapadmin.js", "id=\"list\"|id=\"apply\"|id=\"upload\"|id=\"maps\"|id=\"mapConfiges\"|id=\"imageFilePath\"")]
        [InlineData("Details/Index", "/js/views/details/index.js", "id=\"players\"|id=\"options\"|id=\"maps\"|id=\"chat\"|id=\"msg\"|id=\"ready\"|id=\"start\"|id=\"leave\"")]
        [InlineData("Details/Match", "/js/views/details/match.js", "id=\"players\"|id=\"ready\"|id=\"start\"|id=\"leave\"")]
        [InlineData("Home/Index", "/js/layouts/common.js", "<h1>")]
        [InlineData("Home/Privacy", "/js/layouts/common.js", "<h1>")]
        [InlineData("Styleui/Index", "/js/layouts/common.js", "<h1>")]
        public void PageRendersTheElementsItsScriptNeeds(string path, string script, string elements)
        {
            Client client = platform.Main;
            HttpResponseMessage page = client.GetResponse(path);
            string html = page.Content.ReadAsStringAsync().Result;
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("/electron/renderer.js", html);
            Assert.Contains("/js/layouts/common.js", html);
            // For the Home and Styleui pages the page script is common.js itself, so this
            // assertion repeats the one above.
            Assert.Contains(script, html);
            // Markers are joined with '|' in the inline data. Most are element ids, but for
            // Modal/Setting they are the script names the page must include, and for the plain
            // Home and Styleui pages only an h1 tag.
            foreach (string element in elements.Split('|'))
            {
                Assert.Contains(element, html);
            }
            // The script is kept with a leading slash for the HTML match and trimmed here, because
            // client paths are given relative, as in "Login/Index".
            Assert.Equal(HttpStatusCode.OK, client.GetResponse(script.TrimStart('/')).StatusCode);
        }

        [Fact]
        public void ErrorPageShowsTheRequestId()
        {
            string html = platform.Main.GetResponse("Home/Error").Content.ReadAsStringAsync().Result;
            // The pattern needs at least one non-'<' character inside the code element, so an
            // empty request id fails.
            Assert.Matches("Request ID: <code>[^<]+</code>", html);
        }
    }
}
