using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using ClientCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CncElectron.Tests.Fixture
{
    /// <summary>
    /// One client process as a user starts it (/electronWebPort=N), run from its own copy of the program folder
    /// with PlatformHost pointing at the platform stand-in; its stdout lines are kept.
    /// </summary>
    public sealed class Client : IDisposable
    {
        private readonly Process process;
        private readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        private readonly List<Page> pages = new List<Page>();

        public readonly ConcurrentQueue<string> Output = new ConcurrentQueue<string>();

        /// <summary>
        /// The program folder lies three folders down, as in an installed app's resources, since the game download
        /// saves three folders above it; settings are more lines for its settings file.
        /// </summary>
        public Client(PlatformFixture platform, string gamePath, string lockFolder, string settings)
        {
            Folder = Path.Combine(Path.GetTempPath(), "cnc-client-" + Guid.NewGuid().ToString("N"), "app", "resources", "bin");
            Copy(Path.Combine(PlatformFixture.Root, "CncElectron/bin/Debug/net10.0"), Folder);
            File.WriteAllText(Path.Combine(Folder, "UserSettings.ini"), $"[Settings]\nPlatformHost=127.0.0.1:{platform.PlatformPort}\nGamePath={gamePath}\n{settings}\n");
            Port = PlatformFixture.FreePort();
            string tmp = lockFolder ?? Directory.CreateDirectory(Path.Combine(Folder, "tmp")).FullName;
            process = Run(Path.Combine(Folder, "CncElectron.dll"), "/electronWebPort=" + Port, Folder, tmp, Output);
            http.BaseAddress = new Uri($"http://localhost:{Port}/");
            WaitForOutput("electron: window 1 loads");
            Main = OpenPage("/Login/index");
            WaitUntil(() => Output.Any(a => a.Contains("clears cache") || a.Contains("held by another process")), 60, "start-up work");
        }

        public string Folder { get; }

        public int Port { get; }

        public long UserId { get; private set; }

        /// <summary>
        /// The page of the main window, answering the heartbeat; its connecting lets the start-up work run.
        /// </summary>
        public Page Main { get; private set; }

        public bool HasExited => process.HasExited;

        /// <summary>
        /// What the Login page does: posts LoginSuccess (with the client's version, empty as the page sends it), then waits
        /// for loading step 3 and the lobby's channels.
        /// </summary>
        public void Login(long userId, string name, string version = "")
        {
            UserId = userId;
            JObject result = Post("Login/LoginSuccess", new { nickName = name, userId, avatar = "", headers = JsonConvert.SerializeObject(new Dictionary<string, string> { ["access_token"] = userId.ToString(), ["app_version_code"] = version }) });
            if (!(bool)result["success"])
            {
                throw new InvalidOperationException("login refused: " + result);
            }
            Main.Next(ChannelMsgType.LOADING_PROCESS, info => (int)info == 3, 120);
            Main.Next(ChannelMsgType.LOADING_PROCESS, info => (int)info == 2, 60);
        }

        /// <summary>
        /// A renderer connected to the bridge as the page at that path (the window showing it).
        /// </summary>
        public Page OpenPage(string path)
        {
            var page = new Page(Port, path);
            pages.Add(page);
            return page;
        }

        public JToken Get(string path)
        {
            return Parse(http.GetStringAsync(path).Result);
        }

        public JObject Post(string path, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return (JObject)Parse(http.PostAsync(path, content).Result.Content.ReadAsStringAsync().Result);
        }

        public HttpResponseMessage GetResponse(string path)
        {
            return http.GetAsync(path).Result;
        }

        /// <summary>
        /// Waits for a stdout line holding the text; zero seconds only looks at what came so far.
        /// </summary>
        public string WaitForOutput(string text, int seconds = 60)
        {
            string line = null;
            WaitUntil(() => (line = Output.FirstOrDefault(a => a.Contains(text))) != null || seconds == 0, seconds, "client output " + text);
            return line;
        }

        /// <summary>
        /// The client's log file (nlog.config: logs/ in its folder), read while it is written.
        /// </summary>
        public string Log()
        {
            string file = Directory.GetFiles(Path.Combine(Folder, "logs")).Single();
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        private static JToken Parse(string text)
        {
            return string.IsNullOrEmpty(text) ? JValue.CreateNull() : JToken.Parse(text);
        }

        public void Dispose()
        {
            foreach (Page page in pages)
            {
                page.Dispose();
            }
            Kill(process);
            http.Dispose();
        }

        /// <summary>
        /// A game folder for runs: the placeholder gamemd.exe the client looks for.
        /// </summary>
        public static string LayOutGame(string folder)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "gamemd.exe"), "placeholder for the game's gamemd.exe\n");
            return folder;
        }

        internal static Process Run(string dll, string arguments, string workingDirectory, string tmp, ConcurrentQueue<string> output)
        {
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments}") { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
            if (tmp != null)
            {
                info.Environment["TMPDIR"] = tmp;
            }
            var started = new Process { StartInfo = info };
            started.OutputDataReceived += (s, e) => { if (e.Data != null) output?.Enqueue(e.Data); };
            started.ErrorDataReceived += (s, e) => { if (e.Data != null) output?.Enqueue(e.Data); };
            started.Start();
            started.BeginOutputReadLine();
            started.BeginErrorReadLine();
            return started;
        }

        internal static void Kill(Process started)
        {
            try
            {
                started.Kill(true);
                started.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }
        }

        public static void WaitUntil(Func<bool> done, int seconds, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("waited for " + what);
                }
                Thread.Sleep(100);
            }
        }

        private static void Copy(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dir.Replace(from, to));
            }
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(from, to));
            }
        }
    }
}
