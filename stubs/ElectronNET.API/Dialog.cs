// Stand-in for Electron's dialog module: a message box becomes a stdout line.
using System;

namespace ElectronNET.API
{
    /// <summary>
    /// Prints the dialogs it is asked to show.
    /// </summary>
    public sealed class Dialog
    {
        internal Dialog()
        {
        }

        public void ShowErrorBox(string title, string content)
        {
            Console.WriteLine("electron: error box \"" + title + "\": " + content);
        }
    }
}
