/*
 * Event data that carries received text and a Handled flag that handlers can set.
 */
using System;

namespace SignalStudio.Models
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public string Text { get; set; }

        public MessageReceivedEventArgs(string text)
        {
            Text = text;
        }
    }
}
