// Stand-in for ElectronNET's BrowserWindowOptions: the options the client creates its windows with.
namespace ElectronNET.API.Entities
{
    /// <summary>
    /// A window's options; the window keeps them and updates size, limits and flags as it is changed.
    /// </summary>
    public class BrowserWindowOptions
    {
        public bool Show { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int MinWidth { get; set; }

        public int MinHeight { get; set; }

        public int MaxWidth { get; set; }

        public int MaxHeight { get; set; }

        public bool Frame { get; set; }

        public bool Center { get; set; }

        public bool UseContentSize { get; set; }

        public bool Transparent { get; set; }

        public bool Resizable { get; set; }

        public bool Maximizable { get; set; }

        public bool Minimizable { get; set; }

        public bool SkipTaskbar { get; set; }

        public bool Modal { get; set; }
    }
}
