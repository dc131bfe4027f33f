// Stand-in for Electron's screen module: one 1920x1080 display.
using System.Threading.Tasks;
using ElectronNET.API.Entities;

namespace ElectronNET.API
{
    /// <summary>
    /// Reports the primary display.
    /// </summary>
    public sealed class Screen
    {
        internal Screen()
        {
        }

        public Task<Display> GetPrimaryDisplayAsync()
        {
            return Task.FromResult(new Display { WorkAreaSize = new Size { Width = 1920, Height = 1080 } });
        }
    }
}
