/*
 * Bundles an Electron.NET BrowserWindow with a channel name and the SendChannelMsg to send on that
 * channel.
 */
using ElectronNET.API;

namespace CncElectron.Entities
{
   public class SendToWebInfo
    {
        /// <summary>
        /// 通信发送体
        /// </summary>
        public BrowserWindow browserWindow { get; set; }

        public string channel { get; set; }

        public SendChannelMsg sendChannelMsg { get; set; }
    }
}
