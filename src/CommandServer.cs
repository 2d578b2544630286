/*
 * Runs a WebSocket server on the loopback address and tracks each connected client as a
 * CommandConnection. The library creates one Behavior per session, and the service initializer
 * gives each one the owning server. The Behavior's open and close callbacks add and remove its
 * connection in the locked list and raise ClientConnected and ClientDisconnected. Incoming text
 * and binary frames are passed on as MessageReceived and DataReceived without naming the sender.
 * TestPort connects a client to a port and checks that an id broadcast by this server arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;
using SignalStudio;
using System.Threading;

namespace SignalStudio.Models
{
    public class CommandServer : IDisposable
    {
        private WebSocketServer m_server;
        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<ConnectionEventArgs> ClientConnected;
        public event EventHandler<ConnectionEventArgs> ClientDisconnected;
        public LogBase Log { get; set; } = new Log();
        public IEnumerable<CommandConnection> Connections
        {
            get
            {
                return m_connections;
            }
        }


        /// <summary>
        /// Locked on the list itself in the send, connect and disconnect paths.
        /// </summary>
        List<CommandConnection> m_connections = new List<CommandConnection>();

        public CommandServer(int port)
        {
            Port = port;
        }

        public void Dispose()
        {
            Stop();
        }


        /// <summary>
        /// Returns true at once when already listening. With autoPort, Port is replaced by the
        /// usable port NetTools reports starting from the current Port; a result of zero or less
        /// means none was found, and the server stays stopped.
        /// </summary>
        public bool Start(bool autoPort = false)
        {
            if (IsRunning())
            {
                return true;
            }
            if (!autoPort)
            {
                return DoStart();
            }
            var usablePort = NetTools.GetUsablePort(Port, 20, 200);
            if (usablePort > 0)
            {
                Port = usablePort;
                return DoStart();
            }
            return false;
        }
        private bool DoStart()
        {
            // Stops any previous server first, then binds to loopback, so only local clients can
            // connect. WaitTime is how long the library waits for ping or close replies, and
            // turning KeepClean off stops it from sweeping out inactive sessions.
            Stop();            
            m_server = new WebSocketServer(System.Net.IPAddress.Loopback, Port);
            m_server.WaitTime = new TimeSpan(0, 0, 30);
            m_server.KeepClean = false;

            m_server.AddWebSocketService<Behavior>("/", (behavior) =>
            {
                behavior.CommandServer = this;                
            });            
            m_server.Start();
            // Success is judged by whether the server is listening after Start.
            return m_server.IsListening;
        }

        public void Stop()
        {
            // Does nothing when the server was never started or is already stopped; m_server stays
            // set afterwards.
            if (m_server == null) return;
            if (m_server.IsListening)
            {
                m_server.Stop();
            }
        }


        public bool IsRunning()
        {
            if (m_server == null) return false;
            return m_server.IsListening;
        }
        public int ConnectionCount()
        {
            if (m_server == null) return 0;
            return m_connections.Count;
        }
        public int Port { get; set; }


        public virtual void SendData(byte[] data, bool broadcast = true)
        {
            // The check only catches a server that was never started, because Stop leaves m_server
            // in place. With broadcast false, only the first connection in join order receives the
            // data.
            if (m_server == null) throw new InvalidOperationException("Server is not started.");
            lock (m_connections)
            {
                foreach (var item in m_connections)
                {
                    item.SendData(data);
                    if (!broadcast) break;
                }
            }
        }

        public virtual void SendMessage(string text, bool broadcast = true)
        {
            if (m_server == null) throw new InvalidOperationException("Server is not started.");
            lock (m_connections)
            {
                foreach (var item in m_connections)
                {
                    item.SendText(text);
                    if (!broadcast) break;
                }
            }
        }

       
        public bool TestPort(int expected = -1)
        {
            if (IsRunning() == false)
            {
                return false;
            }
            // The id joins the configured Port and the calling thread's id: port 8080 on thread 5
            // gives "8080_5". It stays based on Port even when another port is tested.
            var id = GetTestPortId();
            var valid = false;

            // A non-positive expected value tests the configured Port.
            int currentPort = expected <= 0 ? Port : expected;

            var url = "ws://localhost:" + currentPort;
            var client = new CommandClient();
            client.Url = url;
            var waitHandle = new AutoResetEvent(false);

            var onClientConnect = new EventHandler<ConnectionEventArgs>(delegate(object sender, ConnectionEventArgs e)
            {
                waitHandle.Set();
            });
            var onMessageReceive = new EventHandler<MessageReceivedEventArgs>(delegate(object sender, MessageReceivedEventArgs e)
            {
                // Only a text frame equal to the id marks the port valid.
                valid = id == e.Text;
                Log.Info("Port " + currentPort + ": " + (valid ? "valid" : "invalid"));
                waitHandle.Set();
            });
            ClientConnected += onClientConnect;

            client.MessageReceived += onMessageReceive;

            try
            {
                // The client waits up to its default two seconds to open; a failed open returns
                // false before anything is sent.
                var connect = client.Connect();
                if (connect == false)
                {
                    return false;
                }
                // The id goes out once both ends are open: a message that reaches the client while
                // it opens makes the WebSocket library call BeginInvoke, which .NET doesn't support.
                waitHandle.WaitOne(2000);
                // The id is broadcast, so every connected client receives it, not only the test
                // client.
                SendMessage(id, true);
                // If nothing arrives within two seconds, valid stays false.
                waitHandle.WaitOne(2000);
                client.Disconnect();
                return connect && valid;
            }
            finally
            {
                ClientConnected -= onClientConnect;
                MessageReceived -= onMessageReceive;
            }
        }

        private string GetTestPortId()
        {
            var current = Thread.CurrentThread.ManagedThreadId;
            return Port.ToString() + "_" + current;
        }
        

        private void OnDataReceived(byte[] data)
        {
            if (DataReceived != null)
            {
                DataReceived(this, new DataReceivedEventArgs(data));
            }
        }
        private void OnMessageReceived(string text)
        {
            if (MessageReceived != null)
            {
                MessageReceived(this, new MessageReceivedEventArgs(text));
            }
        }

        private void OnClientConnected(CommandConnection connection)
        {
            lock (m_connections)
            {
                m_connections.Add(connection);
            }
            if (ClientConnected != null)
            {
                ClientConnected(this, new ConnectionEventArgs(connection));
            }
        }
        /// <summary>
        /// The connection is removed only if it is still listed, but ClientDisconnected is raised
        /// either way.
        /// </summary>
        private void OnClientDisconnected(CommandConnection connection)
        {
            lock (m_connections)
            {
                if (m_connections.Contains(connection))
                {
                    m_connections.Remove(connection);
                }
            }
            if (ClientDisconnected != null)
            {
                ClientDisconnected(this, new ConnectionEventArgs(connection));
            }
        }

        /// <summary>
        /// One instance per WebSocket session, created by the library. It owns the
        /// CommandConnection that represents the session in the server's list, and relies on the
        /// service initializer setting CommandServer before any callback runs.
        /// </summary>
        public class Behavior : WebSocketBehavior
        {
            public CommandServer CommandServer { get; set; }
            public CommandConnection CommandConnection { get; set; }

            public Behavior()
            {
                CommandConnection = new CommandConnection(this);
            }
            protected override void OnMessage(MessageEventArgs e)
            {
                if (e.IsText)
                {
                    CommandServer.OnMessageReceived(e.Data);
                }
                else if (e.IsBinary)
                {
                    CommandServer.OnDataReceived(e.RawData);
                }
            }

            protected override void OnOpen()
            {
                CommandServer.OnClientConnected(CommandConnection);
            }
            protected override void OnClose(CloseEventArgs e)
            {
                CommandServer.OnClientDisconnected(CommandConnection);
            }

            public void SendText(string text)
            {
                Send(text);
            }
            public void SendData(byte[] data)
            {
                Send(data);
            }
        }
    }


}
