/*
 * Drives window handling of the shared main client over a page's channel and checks the Electron
 * side by the lines it writes to the client's output. Windows are opened, sized, maximised,
 * restored, pointed at an external link and closed, and a game start must hide the main window and
 * later show it again.
 */
using System;
using System.Linq;
using ClientCore;
using CncElectron.Tests.Fixture;
using Xunit;

namespace CncElectron.Tests.Shell
{
    [Collection("platform")]
    public class WindowTests
    {
        private readonly PlatformFixture platform;

        public WindowTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        [Fact]
        public void WindowIpcOpensSizesOperatesAndClosesWindows()
        {
            Client main = platform.Main;
            using (Page page = main.OpenPage("/Login/index"))
            {
                // A unique query string ties the awaited "loads" line to this window only.
                string url = "/Modal/Setting?test=" + Guid.NewGuid().ToString("N");
                page.Send(ChannelMsgType.ShowLobby, new { window = "testmodal", url, width = 3000, height = 500 });
                // The window number is the third space-separated word of a line such as "electron:
                // window 1 loads ...".
                string window = main.WaitForOutput("loads http://localhost:" + main.Port + url).Split(' ')[2];
                // The requested width of 3000 comes out as 1920, while the height of 500 is kept.
                main.WaitForOutput($"window {window} size 1920x500");

                page.Send(ChannelMsgType.SizeLobby, new { window = "testmodal", width = 800, height = 600 });
                main.WaitForOutput($"window {window} size 800x600");

                page.Send(ChannelMsgType.OperateWindow, new { window = "main", size = "max" });
                page.Next(ChannelMsgType.WindowAction, a => (string)a == "1");
                page.Send(ChannelMsgType.OperateWindow, new { window = "main", size = "normal" });
                page.Next(ChannelMsgType.WindowAction, a => (string)a == "0");

                string link = "https://example.org/help/" + window;
                // An empty URL is sent first; the check below that no output line ends in "open
                // external " shows it opened nothing.
                page.Send(ChannelMsgType.OpenDefaultBrowser, new { url = "" });
                page.Send(ChannelMsgType.OpenDefaultBrowser, new { url = link });
                main.WaitForOutput("open external " + link);
                Assert.DoesNotContain(main.Output, a => a.EndsWith("open external "));

                // Closing an unknown window name must not stop the close of the known one that
                // follows.
                page.Send(ChannelMsgType.CloseLobby, new { window = "nosuchmodal" });
                page.Send(ChannelMsgType.CloseLobby, new { window = "testmodal" });
                main.WaitForOutput($"window {window} destroy");
                // The client must still receive the page's heartbeat after the close.
                main.WaitForOutput("receive web heartbeat");
            }
        }

        [Fact]
        public void GameStartHidesTheWindowsAndGameExitShowsThem()
        {
            Client main = platform.Main;
            // Only output written after this point is searched, so earlier hide and show lines are
            // ignored.
            int before = main.Output.Count;
            using (Page page = main.OpenPage("/Login/index"))
            {
                main.Get("Hall/GameTest");
                page.Next(ChannelMsgType.READY_CHECK, null, 60);
            }

            var lines = main.Output.Skip(before).ToList();
            int hide = lines.FindIndex(a => a.EndsWith("window 1 hide"));
            // FindIndex starts at the hide line, so the show must come after it; -1 or an earlier
            // line fails.
            Assert.True(hide >= 0 && lines.FindIndex(hide, a => a.EndsWith("window 1 show")) > hide);
        }
    }
}
