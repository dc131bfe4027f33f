/*
 * Uploads go through the fixture's main client, while downloads and local lists go through the
 * second client, so a map reaches the second client only through the platform. Every map comes
 * from WriteMap with a GUID name, so repeated runs against the shared platform never collide.
 * HaveDuel makes sure the seeded map is on disk before tests that compare download flags. GamePath
 * asks the client where the game lives instead of assuming its folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using ClientCore;
using ClientCore.FileUtils;
using CncElectron.Tests.Fixture;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CncElectron.Tests.Maps
{
    /// <summary>
    /// The map jobs through the client: upload, the platform's catalogue, downloads into the game's map folder and the local lists.
    /// </summary>
    [Collection("platform")]
    public class MapTests
    {
        private readonly PlatformFixture platform;

        public MapTests(PlatformFixture platform)
        {
            this.platform = platform;
        }

        [Fact]
        public void UploadMapSendsTheMapWithItsExtractedPreviewToTheAuthorCentre()
        {
            // The map is written to a separate temporary folder outside any game folder.
            string folder = Directory.CreateTempSubdirectory("cnc-upload").FullName;
            string map = WriteMap(folder, out string name);

            Assert.True((bool)Upload(platform.Main, map, name)["success"]);
            // The upload writes the preview it extracted from the map as a .png beside the map;
            // only that file's first four bytes are checked.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.ChangeExtension(map, ".png")).Take(4));
            var ini = new IniFile(map);
            // The upload writes the chosen models back into the map as GameMode, joined with a
            // comma, and sets ConfigStatus to 1.
            Assert.Equal(("Battle,Team", 1), (ini.GetStringValue("Basic", "GameMode", ""), ini.GetIntValue("Basic", "ConfigStatus", 0)));
            JToken listed = platform.Main.Get("Hall/AuthorGetMap?page=1&limit=50&status=0&isPrivate=0")["data"]["list"].Single(a => (string)a["mapName"] == name);
            // The hash is taken after the upload has rewritten the map, and the stored archive is
            // named after that content.
            Assert.EndsWith(Utilities.CalculateSha1ForFile(map) + ".zip", (string)listed["mapUrl"]);
        }

        [Theory]
        [InlineData(new string[0], "d", "地图文件不能为空!")]
        [InlineData(new[] { "a.map" }, "", "描述信息不能为空!")]
        [InlineData(new[] { "a.txt" }, "d", "请上传.map后缀的地图!")]
        public void UploadMapChecksItsInput(string[] maps, string desc, string message)
        {
            JObject result = platform.Main.Post("Hall/UploadMap", new { maps, desc, models = new[] { "Battle" }, mapId = 0 });
            Assert.Equal((false, message), ((bool)result["success"], (string)result["errorMsg"]));
        }

        [Fact]
        public void DownloadFileUnpacksTheMapWithItsConfigsForTheLoader()
        {
            string map = WriteMap(Directory.CreateTempSubdirectory("cnc-upload").FullName, out string name);
            Upload(platform.Main, map, name);
            // The SHA-1 is taken after the upload rewrote the file, so it matches the archive name
            // the platform stored.
            string sha1 = Utilities.CalculateSha1ForFile(map), custom = Path.Combine(GamePath(platform.Second), "Maps", "Custom");

            platform.Second.Main.Send(ChannelMsgType.DownloadFile, new { sign = sha1, downLoadPath = platform.PlatformUrl + $"redwar/map/prod/{sha1}.zip", isMain = true });
            // Blocks until a progress report for this sign reaches "100.0".
            platform.Second.Main.Next(ChannelMsgType.SendDownloadInfo, a => (string)a["sign"] == sha1 && (string)a["nowPercentage"] == "100.0");
            string unpacked = Path.Combine(custom, Path.GetFileName(map));
            Assert.True(File.Exists(unpacked) && File.Exists(Path.ChangeExtension(unpacked, ".ini")));
            // Only the .ini config was packed, so no .txt arrives. The downloaded archive is
            // removed after unpacking.
            Assert.False(File.Exists(Path.ChangeExtension(unpacked, ".txt")) || File.Exists(Path.Combine(custom, sha1 + ".zip")));
            // The map is listed under Team because the upload gave it the models Battle and Team.
            JToken local = platform.Second.Get("Modal/GetMaps?page=1&limit=100&model=Team").Single(a => (string)a["shA1"] == sha1);
            Assert.NotEmpty((string)local["previewBase64"]);
            // Page 0 with limit 0 gives an empty list.
            Assert.Empty(platform.Second.Get("Modal/GetMaps?page=0&limit=0"));

            string escape = Guid.NewGuid().ToString("N");
            // Two levels up from Maps/Custom is the game folder itself, so a zip named after the
            // GUID there would mean the sign escaped the map folder.
            platform.Second.Main.Send(ChannelMsgType.DownloadFile, new { sign = "../../" + escape, downLoadPath = platform.PlatformUrl + $"redwar/map/prod/{sha1}.zip", isMain = true });
            // The sign is refused and logged; nothing is downloaded for it.
            Client.WaitUntil(() => platform.Second.Log().Contains("invalid sign :../../" + escape), 30, "the refused sign");
            Assert.False(File.Exists(Path.Combine(GamePath(platform.Second), escape + ".zip")));
        }

        [Fact]
        public void HomeGetMapListFlagsLocalMapsAndForwardsTheHeaders()
        {
            Client client = platform.Second;
            HaveDuel(client);
            // The map is written straight into Maps/Custom, so it is already local when the
            // catalogue lists it after upload.
            string map = WriteMap(Path.Combine(GamePath(client), "Maps", "Custom"), out string name);
            Upload(client, map, name);

            // The access_token header carries the user id, and the client forwards it to the
            // platform.
            JToken list = GetWithToken(client, "Modal/HomeGetMapList?pageNum=1&pageSize=100&model=Battle", client.UserId.ToString())["data"]["list"];
            // The seeded duel and the own upload are both on disk, so they are flagged as
            // downloaded; Arena Battle is not on disk.
            Assert.Equal((true, true, false), ((bool)list.Single(a => (string)a["name"] == "Desert Duel")["isDownload"], (bool)list.Single(a => (string)a["name"] == name)["isDownload"], (bool)list.Single(a => (string)a["name"] == "Arena Battle")["isDownload"]));
            // A token the platform does not know comes back as errorCode 401 through the client.
            Assert.Equal(401, (int)GetWithToken(client, "Modal/HomeGetMapList?pageNum=1&pageSize=100", "nobody")["errorCode"]);
            // A page number of 0 yields null data instead of a list.
            Assert.Equal(JValue.CreateNull(), client.Get("Modal/HomeGetMapList?pageNum=0&pageSize=10")["data"]);
        }

        [Fact]
        public void CatalogueAnswersForRulesMapsReportsAndAuthors()
        {
            Client client = platform.Second;
            JToken duel = HaveDuel(client);
            string sha1 = (string)duel["mapSha1"], custom = Path.Combine(GamePath(client), "Maps", "Custom");

            JToken rules = client.Get("Hall/GetGameRules?type=1&ladder=false")["data"]["maps"];
            // For every rule map, isDownload must equal whether <mapSha1>.map exists in
            // Maps/Custom.
            Assert.All(rules, a => Assert.Equal(File.Exists(Path.Combine(custom, a["mapSha1"] + ".map")), (bool)a["isDownload"]));
            Assert.Contains(rules, a => (string)a["mapSha1"] == sha1);
            JToken got = client.Get($"Hall/GetMap?mapSha1={sha1}&model=Battle&gameVersion=1")["data"];
            // GetMap flags the map as downloaded and echoes the requested model and game version.
            Assert.Equal((true, "Battle", 1), ((bool)got["isDownload"], (string)got["lastModel"], (int)got["gameVersion"]));
            Assert.False((bool)client.Get("Hall/GetMap?mapSha1=unknown&model=Battle&gameVersion=0")["success"]);
            // No map has been used to start a game here, so the last-used map is null.
            Assert.Equal(JValue.CreateNull(), client.Get("Modal/GetLastUseMap")["data"]);

            Assert.True((bool)client.Get($"Modal/ReportMapInfo?mapId={duel["id"]}&reasonId=1")["success"]);
            // ApplyToAuthor answers with status 1.
            Assert.Equal(1, (int)client.Get("Hall/ApplyToAuthor?reason=I%20make%20maps&qq=1")["data"]["status"]);
        }

        /// <summary>
        /// The seeded map Desert Duel, downloaded into the client's map folder unless it is there.
        /// </summary>
        private static JToken HaveDuel(Client client)
        {
            JToken duel = client.Get("Modal/HomeGetMapList?pageNum=1&pageSize=100&model=Battle")["data"]["list"].Single(a => (string)a["name"] == "Desert Duel");
            // The download is skipped when <mapSha1>.map already exists, so calling this from
            // several tests downloads the map at most once.
            if (!File.Exists(Path.Combine(GamePath(client), "Maps", "Custom", duel["mapSha1"] + ".map")))
            {
                client.Main.Send(ChannelMsgType.DownloadFile, new { sign = duel["mapSha1"], downLoadPath = duel["mapUrl"], isMain = true });
                // Waits for 100 percent, so the map file exists when this returns.
                client.Main.Next(ChannelMsgType.SendDownloadInfo, a => (string)a["sign"] == (string)duel["mapSha1"] && (string)a["nowPercentage"] == "100.0");
            }
            return duel;
        }

        /// <summary>
        /// A map of its own name (two starts, modes Battle) with a 2x1 preview in [PreviewPack], and two config files beside it (only the .ini one has a suffix that UploadMap packs).
        /// </summary>
        private static string WriteMap(string folder, out string name)
        {
            name = "Map " + Guid.NewGuid().ToString("N");
            // Spaces in the name become underscores in the file name, while [Basic] Name below
            // keeps the space; the catalogue lists the map by that Name.
            string map = Path.Combine(folder, name.Replace(' ', '_') + ".map");
            Directory.CreateDirectory(folder);
            // GameMode is only Battle here; Upload sends Battle and Team, and the upload test
            // checks that the models replaced it.
            File.WriteAllText(map, $"[Basic]\r\nName={name}\r\nAuthor=Alice\r\nGameMode=Battle\r\n\r\n[Map]\r\nSize=0,0,40,40\r\nLocalSize=2,4,36,32\r\n\r\n[Waypoints]\r\n0=8008\r\n1=32032\r\n\r\n[Preview]\r\nSize=0,0,2,1\r\n\r\n[PreviewPack]\r\n1=CgAGABf/AAAA/wARAAA=\r\n");
            File.WriteAllText(Path.ChangeExtension(map, ".ini"), "[General]\r\n");
            // Both configs have the same content and differ only in suffix, so whatever a download
            // leaves out is down to the suffix.
            File.WriteAllText(Path.ChangeExtension(map, ".txt"), "[General]\r\n");
            return map;
        }

        private static JObject Upload(Client client, string map, string name)
        {
            // mapId 0 makes each call a new upload. Both configs are offered, and only the .ini
            // one gets packed.
            return client.Post("Hall/UploadMap", new { name, authorName = "Alice", maps = new[] { map }, models = new[] { "Battle", "Team" }, mapConfiges = new[] { Path.ChangeExtension(map, ".ini"), Path.ChangeExtension(map, ".txt") }, version = "1.0", desc = "a test map", mapId = 0 });
        }

        private static string GamePath(Client client)
        {
            return (string)client.Get("Modal/GetGameSettings")["gamePath"];
        }

        /// <summary>
        /// The request is built by hand so each call can set its own access_token value. Send is
        /// synchronous, and .Result blocks until the body has been read.
        /// </summary>
        private static JObject GetWithToken(Client client, string path, string token)
        {
            using (var http = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, $"http://localhost:{client.Port}/{path}");
                request.Headers.Add("access_token", token);
                return JObject.Parse(http.Send(request).Content.ReadAsStringAsync().Result);
            }
        }
    }
}
