/*
 * Checks CommandServer and CommandClient over a real local WebSocket connection. Every server and
 * client event is added to one blocking queue, and the test reads them back in order. Each send is
 * matched to the event it should cause, in both directions and for both text and binary. The
 * second test covers connect failures.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SignalStudio.Models.Tests
{
    public class ServerClientTests
    {
        [Fact]
        public void ServerAndClientExchangeTextAndBinaryAndTellConnects()
        {
            var events = new BlockingCollection<string>();
            using (var server = new CommandServer(27700))
            {
                server.ClientConnected += (s, e) => events.Add("connected");
                server.ClientDisconnected += (s, e) => events.Add("disconnected");
                server.MessageReceived += (s, e) => events.Add("text " + e.Text);
                server.DataReceived += (s, e) => events.Add("data " + e.Data.Length);
                Assert.True(server.Start(true));

                // The client address is built from server.Port rather than from the number passed
                // to the constructor.
                var client = new CommandClient { Url = "ws://localhost:" + server.Port };
                client.MessageReceived += (s, e) => events.Add("client text " + e.Text);
                client.DataReceived += (s, e) => events.Add("client data " + e.Data.Length);
                Assert.True(client.Connect());
                Assert.Equal("connected", Next(events));

                client.SendMessage("up");
                Assert.Equal("text up", Next(events));
                client.SendData(new byte[] { 1, 2 });
                Assert.Equal("data 2", Next(events));
                server.SendMessage("down");
                Assert.Equal("client text down", Next(events));
                server.SendData(new byte[] { 3 });
                Assert.Equal("client data 1", Next(events));

                client.Disconnect();
                Assert.Equal("disconnected", Next(events));
                // After the client leaves, TestPort is still expected to succeed until Stop is
                // called.
                Assert.True(server.TestPort());

                server.Stop();
                Assert.False(server.IsRunning());
            }
        }

        [Fact]
        public void ClientConnectIsFalseOnAClosedPortAndThrowsWithoutUrl()
        {
            // Port 0 lets the system choose a free port. Stopping the listener straight away
            // leaves a port with nothing listening, so Connect should return false rather than
            // throw.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.False(new CommandClient { Url = "ws://localhost:" + port }.Connect());
            // Without a Url, Connect throws instead of returning false.
            Assert.Throws<InvalidOperationException>(() => new CommandClient().Connect());
        }

        private static string Next(BlockingCollection<string> events)
        {
            // Waits at most 5 seconds for each event, so a missing event fails the test instead of
            // blocking it.
            Assert.True(events.TryTake(out var e, 5000), "no event came");
            return e;
        }
    }
}
