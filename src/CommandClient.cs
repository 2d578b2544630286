/*
 * Wraps a WebSocket client connection. Connect builds a new socket from Url, hooks its open,
 * close, message and error callbacks to this class's events and log, and then blocks until the
 * socket opens or the wait runs out. Text frames raise MessageReceived and binary frames raise
 * DataReceived. Send calls are dropped until Connect has created a socket.
 */
using SignalStudio;
using System;
using System.Diagnostics;
using WebSocketSharp;

namespace SignalStudio.Models
{
    public class CommandClient : IDisposable
    {
        private WebSocket m_websocket;
        public Log Log { get; set; } = new Log();
        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<ConnectionEventArgs> Connected;
        public event EventHandler<ConnectionEventArgs> Disconnected;

        public CommandClient()
        {

        }

        public void Dispose()
        {
            Disconnect();
        }

        public string Url { get; set; }

        private bool isOpen()
        {
            if (m_websocket == null) return false;
            return m_websocket.IsAlive;
        }

        /// <summary>
        /// Throws before any socket is built when Url is null or empty. Returns whether the socket
        /// is alive once the library's Connect call returns.
        /// </summary>
        public virtual bool Connect(int timeoutInMS = 2000)
        {
            if (string.IsNullOrEmpty(Url))
            {
                throw new InvalidOperationException("Url is null.");
            }

            m_websocket = new WebSocket(Url);

            m_websocket.OnOpen += delegate (object sender, EventArgs e)
            {
                OnConnected();
            };

            m_websocket.OnClose += delegate (object sender, CloseEventArgs e)
            {
                OnDisconnected();
            };

            m_websocket.OnMessage += delegate (object sender, MessageEventArgs e)
            {
                if (e.IsText)
                {
                    OnMessageReceived(e.Data);
                }
                else if (e.IsBinary)
                {
                    OnDataReceived(e.RawData);
                }
            };

            m_websocket.OnError += delegate (object sender, ErrorEventArgs e)
            {
                Log.Warning(e.Message);
            };

            // The wait time is whole seconds from integer division: 2000 ms gives 2 s, 1500 ms
            // gives 1 s, and anything under 1000 ms gives zero.
            m_websocket.WaitTime = new TimeSpan(0, 0, timeoutInMS / 1000);

            m_websocket.Connect();

            return m_websocket.IsAlive;
        }

        public virtual void Disconnect()
        {
            // Does nothing before the first Connect; closing an open socket leads to Disconnected
            // through the OnClose handler.
            if (m_websocket == null) return;
            m_websocket.Close();
        }

        public virtual void SendData(byte[] data)
        {
            // Like SendMessage, this is silently skipped when Connect has never run.
            if (m_websocket == null) return;
            m_websocket.Send(data);
        }

        public virtual void SendMessage(string text)
        {
            if (m_websocket == null) return;
            m_websocket.Send(text);
        }

        /// <summary>
        /// Called from the socket's message callback, so handlers run on the library's callback
        /// thread.
        /// </summary>
        public void OnDataReceived(byte[] data)
        {
            if (DataReceived != null)
            {
                DataReceived(this, new DataReceivedEventArgs(data));
            }
        }
        public void OnMessageReceived(string text)
        {
            if (MessageReceived != null)
            {
                MessageReceived(this, new MessageReceivedEventArgs(text));
            }
        }

        public void OnConnected()
        {
            if (Connected != null)
            {
                // The client has no connection object of its own, so both connection events carry
                // null.
                Connected(this, new ConnectionEventArgs(null));
            }
        }
        public void OnDisconnected()
        {
            if (Disconnected != null)
            {
                Disconnected(this, new ConnectionEventArgs(null));
            }
        }
    }
}
