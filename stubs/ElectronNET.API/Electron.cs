// Stand-in for ElectronNET's Electron entry point, HybridSupport and BridgeSettings.
namespace ElectronNET.API
{
    /// <summary>
    /// The host's modules, one instance each for the whole process.
    /// </summary>
    public static class Electron
    {
        public static App App { get; } = new App();

        public static WindowManager WindowManager { get; } = new WindowManager();

        public static IpcMain IpcMain { get; } = new IpcMain();

        public static Dialog Dialog { get; } = new Dialog();

        public static Shell Shell { get; } = new Shell();

        public static Screen Screen { get; } = new Screen();

        public static AutoUpdater AutoUpdater { get; } = new AutoUpdater();
    }

    /// <summary>
    /// Whether the program runs inside the host; set by UseElectron.
    /// </summary>
    public static class HybridSupport
    {
        public static bool IsElectronActive { get; internal set; }
    }

    /// <summary>
    /// The port of the client's web server that the windows load their pages from.
    /// </summary>
    public static class BridgeSettings
    {
        public static string WebPort { get; internal set; } = "8001";
    }
}
