/*
 * Adapts one server-side WebSocket session (a CommandServer.Behavior) to ICommandConnection. It
 * forwards sends to that session and reads the session's id and remote endpoint.
 */
using SignalStudio;

namespace SignalStudio.Models
{
    public class CommandConnection : ICommandConnection
    {
        /// <summary>
        /// Every member tolerates a missing Behavior: Id is then empty, UserEndPoint is null and
        /// sends do nothing.
        /// </summary>
        public CommandConnection(CommandServer.Behavior behavior = null)
        {
            Behavior = behavior;
        }
        public string Id
        {
            get
            {
                if (Behavior != null)
                {
                    return Behavior.ID;
                }
                return string.Empty;
            }
        }

        public System.Net.IPEndPoint UserEndPoint
        {
            get
            {
                if (Behavior != null)
                {
                    // The remote address and port of the connected peer.
                    return Behavior.Context.UserEndPoint;
                }
                return null;
            }
        }

        public CommandServer.Behavior Behavior { get; set; }

        public virtual void SendText(string text)
        {
            if (Behavior != null)
            {
                Behavior.SendText(text);
            }
        }
        public virtual void SendData(byte[] data)
        {
            if (Behavior != null)
            {
                Behavior.SendData(data);
            }
        }
    }
}
