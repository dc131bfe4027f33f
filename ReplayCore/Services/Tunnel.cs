using System.Net;

namespace ReplayCore.Services
{
    /// <summary>
    /// A game in the request table: the replay it plays and, once it has sent, its address.
    /// </summary>
    public class Tunnel
    {
        public GameIDEnum GameId { get; set; }

        public IPEndPoint RemoteEP { get; set; }
    }
}
