/*
 * Records the entry assembly's version, runs a permission check, clears the default proxy and then
 * builds and runs a generic host. The host logs only through NLog and serves the web app through
 * Electron.NET, using Startup for configuration. Initialize is a separate step that Startup calls
 * later, once the main window first becomes ready.
 */
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using ElectronNET.API;
using System.Collections.Generic;
using System.Net;

namespace CncElectron
{
    public static class Program
    {
        public static string Env = "prod";
        public static long StartTime = 0;

        public static System.Version AssemblyVession;

        public static void Main(string[] args)
        {
            AssemblyVession = Assembly.GetEntryAssembly().GetName().Version;
            PreStartup.CheckPermissions();
            // A null default proxy makes WebRequest-based calls connect directly instead of going
            // through a system proxy.
            WebRequest.DefaultWebProxy = null;
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureLogging((logBuilder) =>
                {
                    // Removes the default console and debug providers so NLog is the only logging
                    // provider.
                    logBuilder.ClearProviders();
                    // NLog: setup NLog for Dependency injection
                    logBuilder.AddNLog();
                    // The relative path "nlog.config" is resolved against the process's working
                    // directory.
                    NLog.LogManager.LoadConfiguration("nlog.config");
                }) 
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseElectron(args);
                    webBuilder.UseStartup<Startup>();
                });
        public static void Initialize(string arg)
        {
            // The argument is ignored, so the null passed from Startup has no effect on the fixed
            // parameters built here.
            StartupParams param = new StartupParams(false, false, new List<string>());
            PreStartup.Initialize(param);
        }
    }
}
