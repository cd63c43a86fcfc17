using RemotelyOS7.Core;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace RemotelyOS7.TcpNetworkProvider
{
    public class TcpServerProvider : NetworkServerProvider
    {

        public TcpServerProvider(NetworkServerContext options) : base(options)
        {
        }
        TcpListener? tcpListener = null;
        readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Throws before any socket opens if PacketCreator or Host is missing. Host must be an IP
        /// literal, because IPAddress.Parse does no name lookup.
        /// </summary>
        public override bool Run()
        {
            if (Options.PacketCreator == null)
            {
                throw new ArgumentNullException("PacketCreator is null!");
            }
            if (Options.Host == null)
            {
                throw new ArgumentNullException("Host is null");
            }
            tcpListener = new TcpListener(IPAddress.Parse(Options.Host), Options.Port);
            tcpListener.Start(Options.Backlog);

            // The accept loop runs on its own long-running task, so Run returns true as soon as
            // the listener has started.
            Task.Factory.StartNew(async () =>
            {
                while (!tokenSource.IsCancellationRequested)
                {
                    // This await is outside the try block, so an exception from
                    // AcceptTcpClientAsync ends the loop task instead of one client.
                    TcpClient socket = await tcpListener.AcceptTcpClientAsync();
                    try
                    {
                        socket.NoDelay = true;
                        socket.Client.SetKeepAlive(1, 5000, 5000);
                        OnAcceptHandle(new TcpClientConnection(socket));
                    }
                    catch (Exception)
                    {
                        // A failure in per-socket setup closes only that client, and the loop
                        // keeps accepting.
                        socket.Close();
                    }
                }

            }, TaskCreationOptions.LongRunning);

            return true;
        }
        public override bool Stop()
        {
            tokenSource.Cancel();
            // Only valid after Run, because tcpListener is null before that.
            tcpListener!.Stop();
            return true;
        }
    }
}
