using RemotelyOS7.Core;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace RemotelyOS7.TcpNetworkProvider
{
    public class TcpClientProvider : NetworkClientProvider
    {
        protected async override Task<IConnection> GetConnetion(string host, int port, CancellationToken token)
        {
            TcpClient client = new TcpClient();
            // Disables Nagle batching so small writes go out at once.
            client.NoDelay = true;
            // Turns keep-alive on with 5000 ms idle and 5000 ms between probes, on Windows only.
            client.Client.SetKeepAlive(1, 5000, 5000);
            await client.ConnectAsync(host, port);

            return new TcpClientConnection(client);
        }
        public override bool Run()
        {
            return true;
        }
        public override bool Stop()
        {
            return true;
        }
    }
}
