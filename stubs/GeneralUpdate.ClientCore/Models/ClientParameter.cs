// Stand-in for GeneralUpdate's ClientParameter: what the client tells the update library.
namespace GeneralUpdate.ClientCore.Models
{
    /// <summary>
    /// The running version, where to get the update list and where to install it.
    /// </summary>
    public class ClientParameter
    {
        public string ClientVersion { get; set; }

        public int ClientType { get; set; }

        public string AppName { get; set; }

        public string MainAppName { get; set; }

        public string InstallPath { get; set; }

        public string ValidateUrl { get; set; }

        public string UpdateUrl { get; set; }

        public string RestartPath { get; set; }
    }
}
