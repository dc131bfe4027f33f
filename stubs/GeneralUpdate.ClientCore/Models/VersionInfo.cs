// Stand-in for GeneralUpdate's version entity: one update package the server lists.
namespace GeneralUpdate.ClientCore.Models
{
    /// <summary>
    /// A package: its name, version, download address and checksum.
    /// </summary>
    public class VersionInfo
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Url { get; set; }

        public string MD5 { get; set; }

        public override string ToString()
        {
            return Name + " " + Version;
        }
    }
}
