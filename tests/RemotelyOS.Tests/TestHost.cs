using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RemotelyOS.Basic;
using RemotelyOS7.Core;
using RemotelyOS7.Core.Utils;
using RemotelyOS7.TcpNetworkProvider;

namespace RemotelyOS.Tests
{
    /// <summary>
    /// Values start at 1, so Sum to Text are 2 to 5.
    /// </summary>
    public enum Cmd
    {
        Upper = 1,
        Sum,
        Fail,
        Hang,
        Text,
    }

    /// <summary>
    /// The body of a Sum request and of its reply. The reply carries the sum in A.
    /// </summary>
    public struct Pair
    {
        public int A { get; set; }
        public int B { get; set; }
    }

    /// <summary>A server and a builder on 127.0.0.1 and a free port; Dispose stops what was opened.</summary>
    public sealed class TestHost : IDisposable
    {
        public const string User = "demo";
        public const string Password = "secret";
        public TcpServerProvider Server { get; }
        public DefaultRemotelyOSBuilder Builder { get; }
        private readonly System.Collections.Generic.List<IPacketReaderConnection> opened = new();

        public TestHost(Func<Header, CommandController> factory = null, PacketCreator creator = null, string password = Password)
        {
            // Port 0 then Stop: the OS hands out a free port for the server to bind, and another
            // process could claim it in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The server always checks TestHost.Password. The password argument goes only to the
            // builder, so any other value is refused.
            Server = new TcpServerProvider(new NetworkServerContext
            {
                Host = "127.0.0.1",
                Port = port,
                PacketCreator = creator ?? new DefaultCreator(),
                User = User,
                Password = Password,
                CommandControllerFactory = factory ?? (_ => new UpperServerController()),
            });
            Server.Run();
            Builder = new DefaultRemotelyOSBuilder("127.0.0.1", port, User, password);
        }

        /// <summary>
        /// Connections passed here are stopped on Dispose. The same connection is returned so calls
        /// can be chained.
        /// </summary>
        public IPacketReaderConnection Track(IPacketReaderConnection connection)
        {
            opened.Add(connection);
            return connection;
        }

        /// <summary>
        /// Returns without throwing once the timeout passes, so callers assert afterwards.
        /// </summary>
        public static async Task WaitUntil(Func<bool> condition, int timeout = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeout);
            while (!condition() && DateTime.UtcNow < end)
            {
                await Task.Delay(20);
            }
        }

        public void Dispose()
        {
            foreach (var connection in opened)
            {
                // Blocks on each stop before the server itself stops.
                connection.StopAsync().Wait();
            }
            Server.Stop();
        }
    }

    /// <summary>Server side: Upper answers the text in upper case, Sum the sum of a Pair, Fail throws, others get No.</summary>
    public class UpperServerController : RemotelyOSServerCommandController
    {
        public override string Name => nameof(UpperServerController);
        public bool Ended { get; private set; }

        protected override Task<Response> OnDataHandle(byte[] data, int lenght)
        {
            // Data that does not parse gets No with no body.
            if (!CommandAnalyzer.CommandParse<Cmd>(data, out var command, out var body))
            {
                return Task.FromResult(Response.No());
            }
            // Only Sum bodies are deserialized as a Pair.
            var pair = command == Cmd.Sum ? body.Deserialize<Pair>() : default;
            return Task.FromResult(command switch
            {
                Cmd.Upper => Response.Ok(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(body).ToUpperInvariant())),
                Cmd.Sum => Response.Ok(new Pair { A = pair.A + pair.B }),
                Cmd.Fail => throw new InvalidOperationException("fail"),
                _ => Response.No(Encoding.UTF8.GetBytes("unknown")),
            });
        }

        protected override Task OnEnd()
        {
            Ended = true;
            return Task.CompletedTask;
        }
    }

    /// <summary>Client side: answers with what Handler returns; records what it was asked.</summary>
    public class ClientCommandController : RemotelyOSCommandController
    {
        public override string Name => nameof(ClientCommandController);
        public override bool DataHandleAsync => true;
        public Func<Cmd, byte[], Task<Response>> Handler { get; set; } =
            (_, body) => Task.FromResult(Response.Ok(body));

        protected override Task<Response> OnDataHandle(byte[] data, int lenght)
        {
            // The parse result is ignored, and Handler gets whatever command and body the parse
            // left.
            CommandAnalyzer.CommandParse<Cmd>(data, out var command, out var body);
            return Handler(command, body);
        }
    }
}
