// Stand-in for ElectronNET's Display and Size entities.
namespace ElectronNET.API.Entities
{
    /// <summary>
    /// A screen and the area windows may use on it.
    /// </summary>
    public class Display
    {
        public Size WorkAreaSize { get; set; }
    }

    /// <summary>
    /// A width and height in pixels.
    /// </summary>
    public class Size
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }
}
