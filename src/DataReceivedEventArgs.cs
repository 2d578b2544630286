/*
 * Event data that carries received bytes and a Handled flag that handlers can set.
 */
using System;

namespace SignalStudio.Models
{
    public class DataReceivedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public byte[] Data { get; set; }

        public DataReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
