/*
 * Registers MVC services and the request pipeline, then, only under Electron, subscribes to the
 * Electron bridge's connection events on a background task. Every bridge status handler writes the
 * shared ProgramConstants.BridgeSuccess flag and logs the event. On connection, ElectronBootstrap
 * opens the frameless main window at the login page and registers its id under "main". On the
 * first ready-to-show it takes the single-instance lock, initializes the program, clears the
 * cache, runs auto-update and unsubscribes itself.
 */
using ElectronNET.API;
using ElectronNET.API.Entities;
using ClientCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Text;
using System.Threading.Tasks;
using CncElectron.Domain.Component;

namespace CncElectron
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // Newtonsoft.Json replaces the built-in System.Text.Json serializer for MVC input and
            // output.
            services.AddControllersWithViews().AddNewtonsoftJson();
            services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Outside Development, unhandled exceptions are re-executed against /Home/Error,
                // and HSTS headers are added.
                app.UseExceptionHandler("/Home/Error");
                app.UseHsts();
            }
            app.UseStaticFiles();
            // UseRouting must come before UseAuthorization and UseEndpoints, so the matched
            // endpoint is known when authorization runs.
            app.UseRouting();
            app.UseAuthorization();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllerRoute(
                    name: "default",
                    pattern: "{controller}/{action}/{id?}");
            });
            // Makes the legacy code-page encodings available to Encoding.GetEncoding, which .NET
            // Core does not provide by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Task.Run(() =>
            {
                // The subscriptions are made only when the process is hosted by Electron, so a
                // plain web run never opens windows.
                if (HybridSupport.IsElectronActive)
                {
                    Program.StartTime = UniversalUtil.GetUtcTime();
                    // ElectronBootstrap and App_BridgeConnectedEvent both handle the same event;
                    // ElectronBootstrap later removes itself, so after that a reconnect only
                    // updates the flag.
                    Electron.App.BridgeConnectedEvent += ElectronBootstrap;
                    Electron.App.BridgeConnectErrorEvent += App_BridgeConnectErrorEvent;
                    Electron.App.BridgeConnectTimeOutEvent += App_BridgeConnectTimeOutEvent;
                    Electron.App.BridgeDisConnectEvent += App_BridgeDisConnectEvent;
                    Electron.App.BridgeErrorEvent += App_BridgeErrorEvent;
                    Electron.App.BridgeConnectedEvent += App_BridgeConnectedEvent;
                }
            });
        }
        #region Electron PRT桥接事件
        /// <summary>
        /// 桥接成功
        /// </summary>
        private void App_BridgeConnectedEvent()
        {
            ProgramConstants.BridgeSuccess = true;
            LoggerHelp.Warn("App_BridgeConnectedEvent Connected");
        }

        /// <summary>
        /// 桥接错误
        /// </summary>
        private void App_BridgeErrorEvent(object sender,object e)
        {
            ProgramConstants.BridgeSuccess = false;
            LoggerHelp.Error(string.Format("App_BridgeErrorEvent :{0}",e));
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        private void App_BridgeDisConnectEvent(object sender, object e)
        {
            ProgramConstants.BridgeSuccess = false;
            LoggerHelp.Error(string.Format("App_BridgeDisConnectEvent :{0}", e));
        }

        /// <summary>
        /// 超时连接
        /// </summary>
        private void App_BridgeConnectTimeOutEvent(object sender, object e)
        {
            ProgramConstants.BridgeSuccess = false;
            LoggerHelp.Error(string.Format("App_BridgeConnectTimeOutEvent :{0}", e));
        }

        /// <summary>
        /// 连接错误
        /// </summary>
        private void App_BridgeConnectErrorEvent(object sender, object e)
        {
            ProgramConstants.BridgeSuccess = false;
            LoggerHelp.Error(string.Format("App_BridgeConnectErrorEvent :{0}", e));
        }
        #endregion
        public async void ElectronBootstrap()
        {
            LoggerHelp.Debug(">>>>>>>>>>>>>>>>>>c# CreateWindowAsync");
            // Minimum and maximum are both 1280x720, so the window keeps a fixed size even though
            // it is marked resizable. The URL targets the login page on BridgeSettings.WebPort.
            var mainWindow = await Electron.WindowManager.CreateWindowAsync(new BrowserWindowOptions
            {
                Show = true,
                Width = 1280,
                Height = 720,
                Frame = false,
                Center = true,
                UseContentSize = true,
                Transparent = true,
                Resizable = true,
                Maximizable = false,
                MaxWidth = 1280,
                MaxHeight = 720,
                MinWidth = 1280,
                MinHeight = 720,
                Minimizable = false,
            }, ($"http://localhost:{BridgeSettings.WebPort}/Login/index"));

            WindowManager.windowMaps.Add("main", mainWindow.Id);

            // The isReadyShow flag makes the start-up steps run only on the first OnReadyToShow,
            // even if the event fires again.
            bool isReadyShow = true;
            mainWindow.OnReadyToShow += async () =>
            {
                LoggerHelp.Debug("c# OnReadyToShow");
                if (isReadyShow)
                {
                    EventListen();
                    // The call returns false when another running instance already holds the lock.
                    // The empty callback means launches of a second instance are ignored here.
                    var lockBool = await Electron.App.RequestSingleInstanceLockAsync((string[] args, string directory) =>
                    {
                    });
                    LoggerHelp.Debug(string.Format("启动状态：{0}", lockBool));
                    // A second client shows an error box and exits; the return skips
                    // initialization and auto-update.
                    if (!lockBool)
                    {
                        Electron.Dialog.ShowErrorBox("启动错误", "启动了多个客户端");
                        Electron.App.Exit();
                        return;
                    }
                    Program.Initialize(null);
                    isReadyShow = false;
                    await mainWindow.WebContents.Session.ClearCacheAsync();
                    await AutoUpdateComponent.AutoUpdateAsync();
                    // Unsubscribing here means a later bridge connection does not create another
                    // main window.
                    Electron.App.BridgeConnectedEvent -= ElectronBootstrap;
                }
            };

            mainWindow.OnMaximize += () =>
            {
                // The renderer gets "1" on maximize and "0" on unmaximize over the WindowAction
                // channel.
                WindowManager.Initialize().SendToRenderer(ChannelMsgType.WindowAction, "1", true);
            };

            mainWindow.OnUnmaximize += () =>
            {
                WindowManager.Initialize().SendToRenderer(ChannelMsgType.WindowAction, "0", true);
            };

            mainWindow.OnClose += () =>
            {
                // Closing the main window leaves the game room, releases the single-instance lock
                // and then exits the whole app.
                WindowManager.Initialize().LeaveGameRoom();
                Electron.App.ReleaseSingleInstanceLock();
                Electron.App.Exit();
            };
        }

        public void EventListen()
        {
            // Start runs on the thread pool, so the ready-to-show handler can go on to the lock
            // check without waiting for it.
            Task.Run(() =>{
                WindowManager.Initialize().Start();
            });
        }
    }
}
