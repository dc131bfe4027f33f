// Stand-in for ElectronNET's UseElectron and the host's node integration: the renderer bridge in the client's web server.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace ElectronNET.API
{
    /// <summary>
    /// UseElectron: the host is present, the web server listens on the host's port and carries the bridge.
    /// </summary>
    public static class WebHostBuilderExtensions
    {
        private const string PortArgument = "/electronWebPort=";

        public static IWebHostBuilder UseElectron(this IWebHostBuilder builder, string[] args)
        {
            // This stub reads only /electronWebPort and then always reports Electron active and
            // always sets the localhost URL. ElectronNET also reads /electronPort and treats
            // Electron as active only when that socket port was given, setting the URL only in
            // that case.
            foreach (string arg in args)
            {
                if (arg.StartsWith(PortArgument, StringComparison.OrdinalIgnoreCase))
                {
                    BridgeSettings.WebPort = arg.Substring(PortArgument.Length);
                }
            }
            HybridSupport.IsElectronActive = true;
            return builder.UseUrls("http://localhost:" + BridgeSettings.WebPort)
                .ConfigureServices(services => services.AddSingleton<IStartupFilter, ElectronBridge>());
        }
    }

    /// <summary>
    /// Serves /electron/renderer.js and the /electron/ipc socket, puts the script in front of every html page,
    /// and connects the bridge once the server listens.
    /// </summary>
    internal sealed class ElectronBridge : IStartupFilter
    {
        /// <summary>
        /// This script gives pages an ipcRenderer with only send and on. It has none of Electron's
        /// invoke, once, sendSync or removeListener, and the event passed to a listener carries
        /// only sender.
        /// </summary>
        private const string RendererScript =
            "(function () {\n" +
            "    var listeners = {}, pending = [];\n" +
            "    var socket = new WebSocket((location.protocol === 'https:' ? 'wss://' : 'ws://') + location.host + '/electron/ipc');\n" +
            "    var ipcRenderer = {\n" +
            "        send: function (channel) {\n" +
            "            var frame = JSON.stringify({ channel: channel, args: Array.prototype.slice.call(arguments, 1) });\n" +
            "            if (pending) { pending.push(frame); } else { socket.send(frame); }\n" +
            "        },\n" +
            "        on: function (channel, listener) {\n" +
            "            (listeners[channel] = listeners[channel] || []).push(listener);\n" +
            "            return ipcRenderer;\n" +
            "        }\n" +
            "    };\n" +
            "    socket.onopen = function () {\n" +
            "        socket.send(location.href + ' ' + (sessionStorage.getItem('electronWindow') || ''));\n" +
            "        pending.forEach(function (frame) { socket.send(frame); });\n" +
            "        pending = null;\n" +
            "    };\n" +
            "    socket.onmessage = function (e) {\n" +
            "        var message = JSON.parse(e.data);\n" +
            "        if (message.channel === 'electron:window') { sessionStorage.setItem('electronWindow', message.args[0]); return; }\n" +
            "        (listeners[message.channel] || []).forEach(function (listener) {\n" +
            "            listener.apply(null, [{ sender: ipcRenderer }].concat(message.args));\n" +
            "        });\n" +
            "    };\n" +
            "    window.require = function (name) { return name === 'electron' ? { ipcRenderer: ipcRenderer } : undefined; };\n" +
            "})();\n";

        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
        {
            return app =>
            {
                var lifetime = app.ApplicationServices.GetRequiredService<IHostApplicationLifetime>();
                lifetime.ApplicationStarted.Register(Electron.App.OnBridgeConnected);
                app.UseWebSockets();
                app.Use(async (context, nextMiddleware) =>
                {
                    if (context.Request.Path == "/electron/renderer.js")
                    {
                        context.Response.ContentType = "text/javascript";
                        await context.Response.WriteAsync(RendererScript);
                        return;
                    }
                    if (context.Request.Path == "/electron/ipc" && context.WebSockets.IsWebSocketRequest)
                    {
                        using (var socket = await context.WebSockets.AcceptWebSocketAsync())
                        {
                            await Electron.IpcMain.ServeAsync(socket, lifetime.ApplicationStopping);
                        }
                        return;
                    }
                    Stream body = context.Response.Body;
                    context.Response.Body = new ScriptInjectStream(context.Response, body);
                    try
                    {
                        await nextMiddleware();
                    }
                    finally
                    {
                        context.Response.Body = body;
                    }
                });
                next(app);
            };
        }
    }

    /// <summary>
    /// Passes a response through, writing the renderer script tag at the start of an html body (after its doctype).
    /// </summary>
    internal sealed class ScriptInjectStream : Stream
    {
        private static readonly byte[] ScriptTag = Encoding.UTF8.GetBytes("<script src=\"/electron/renderer.js\"></script>");
        private readonly HttpResponse response;
        private readonly Stream inner;
        private bool inject;

        /// <summary>
        /// Decides as the headers go out: a 200 html body gets the tag, and a set length grows by it.
        /// </summary>
        public ScriptInjectStream(HttpResponse response, Stream inner)
        {
            this.response = response;
            this.inner = inner;
            response.OnStarting(() =>
            {
                inject = response.StatusCode == StatusCodes.Status200OK && response.ContentLength != 0 && response.ContentType != null
                    && response.ContentType.StartsWith("text/html", StringComparison.OrdinalIgnoreCase);
                if (inject && response.ContentLength.HasValue)
                {
                    response.ContentLength += ScriptTag.Length;
                }
                return Task.CompletedTask;
            });
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// The tag before the first bytes of an html body (once the response started), nothing otherwise.
        /// </summary>
        private byte[] Prefix()
        {
            if (!inject)
            {
                return Array.Empty<byte>();
            }
            inject = false;
            return ScriptTag;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            WriteAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();
        }

        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            if (!response.HasStarted)
            {
                await response.StartAsync(cancellationToken);
            }
            int doctype = inject && buffer.Span.StartsWith("<!"u8) ? buffer.Span.IndexOf((byte)'>') + 1 : 0;
            await inner.WriteAsync(buffer.Slice(0, doctype), cancellationToken);
            await inner.WriteAsync(Prefix(), cancellationToken);
            await inner.WriteAsync(buffer.Slice(doctype), cancellationToken);
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return WriteAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();
        }

        public override void Flush()
        {
            inner.Flush();
        }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            return inner.FlushAsync(cancellationToken);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
