// Stand-in for ElectronNET's PathName: the host paths the client asks for.
namespace ElectronNET.API.Entities
{
    /// <summary>
    /// Names of host paths.
    /// </summary>
    public enum PathName
    {
        Exe
    }
}
