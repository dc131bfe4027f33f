// Stand-in for the platform's servers: starts them all on 127.0.0.1 at the port given (`-- 5100` or `-- --port 5100`).
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using PlatformServer.Chat;

namespace PlatformServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            int index = Array.IndexOf(args, "--port");
            int port = int.Parse(index >= 0 ? args[index + 1] : args.Length > 0 ? args[0] : "5100");

            var platform = new Platform(Seed.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")), Path.Combine(Path.GetTempPath(), $"PlatformServer-{port}"));
            var hub = new ChatHub(platform.MaxPlayersOfChannel);
            platform.Hub = hub;

            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Services.AddSingleton(hub);
            builder.Services.AddSingleton(platform);
            var app = builder.Build();

            // The game-bin address is built as gameDataUrl + "/" + date: one slash stands for many.
            app.Use((context, next) =>
            {
                context.Request.Path = new PathString(Regex.Replace(context.Request.Path.Value ?? "", "/{2,}", "/"));
                return next(context);
            });
            app.UseWebSockets();
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(platform.FilesPath), ServeUnknownFileTypes = true });
            app.Map("/ws/websocket", (RequestDelegate)hub.AcceptAsync);
            platform.MapAddresses(app);
            Console.WriteLine($"platform stand-in listening on http://127.0.0.1:{port}/ (files in {platform.FilesPath})");
            app.Run();
        }
    }
}
