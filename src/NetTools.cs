using System;
using System.Net;
using System.Net.Sockets;

namespace SignalStudio
{
    public static class NetTools
    {
        /// <summary>
        /// The first of count ports from port on that refuses a connection on this machine, each
        /// tried for at most timeoutInMS; 0 when none is free.
        /// </summary>
        public static int GetUsablePort(int port, int count, int timeoutInMS)
        {
            for (int i = 0; i < count; i++)
            {
                using (var client = new TcpClient())
                {
                    try
                    {
                        client.ConnectAsync(IPAddress.Loopback, port + i).Wait(timeoutInMS);
                    }
                    catch (AggregateException)
                    {
                        return port + i;
                    }
                }
            }
            return 0;
        }
    }
}
