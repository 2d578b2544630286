/*
 * Event data that carries a command connection plus two flags, Handled and PortTested, that
 * handlers can set.
 */
using System;

namespace SignalStudio.Models
{
    public class ConnectionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public bool PortTested { get; set; }
        public ICommandConnection Connection { get; set; }

        public ConnectionEventArgs(ICommandConnection connection)
        {
            Connection = connection;
        }
    }
}
