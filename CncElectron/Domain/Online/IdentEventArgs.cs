/*
 * Event data that holds one ident string, set once by the constructor.
 */
using System;

namespace CncElectron.Domain.Online
{
    public class IdentEventArgs : EventArgs
    {
        public IdentEventArgs(string ident)
        {
            Ident = ident;
        }
        public string Ident { get; private set; }
    }
}
