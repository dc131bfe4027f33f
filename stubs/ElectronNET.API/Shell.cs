// Stand-in for Electron's shell module: opening a URL in the default browser becomes a stdout line.
using System;
using System.Threading.Tasks;

namespace ElectronNET.API
{
    /// <summary>
    /// Prints the URLs it is asked to open.
    /// </summary>
    public sealed class Shell
    {
        internal Shell()
        {
        }

        public Task<string> OpenExternalAsync(string url)
        {
            Console.WriteLine("electron: open external " + url);
            return Task.FromResult(string.Empty);
        }
    }
}
