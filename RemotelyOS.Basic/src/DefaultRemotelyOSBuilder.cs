/*
 * Opens TCP connections for command, publish and subscribe controllers to one host and port, each
 * carrying a header that names the controller and its credentials. Every channel method builds the
 * header through CreateHeader, which applies the constructor's hook, then applies the per-call
 * hook, so per-call edits win over builder-wide ones. The subscribe channel then sets PublishId,
 * which overrides either hook. After connecting, each method logs the connection id with the
 * header serialized through SerializeHeader, which masks the password.
 */
using RemotelyOS.Basic;
using RemotelyOS7.Core;
using RemotelyOS7.TcpNetworkProvider;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace RemotelyOS.Basic
{
    public class DefaultRemotelyOSBuilder : IRemotelyOSBuilder
    {
        private readonly TcpClientProvider _clientProvider;
        private readonly ILoggerFactory _loggerFactory;
        private readonly Action<Header> _headerHandle;
        private readonly ILogger _logger;
        private readonly string _user = "RemotelyOS";
        private readonly string _password = "<password>";
        private readonly string _host = "127.0.0.1";
        private readonly int _port = 1523;
        public DefaultRemotelyOSBuilder(string localHost, int port, string user, string password, Action<Header> headerHandle = null)
        {
            _host = localHost;
            _port = port;
            _user = user;
            _password = password;
            _headerHandle = headerHandle;
            _loggerFactory = new DefaultLoggerFactory();
            _clientProvider = new TcpClientProvider();
            _logger = _loggerFactory.CreateLogger(nameof(DefaultRemotelyOSBuilder));
        }

        private Header CreateHeader(PacketControllerBase controllerBase)
        {
            // Controller holds the app's Role and App holds its runtime type name, so a subclass
            // reports its concrete class name.
            var header = new Header()
            {
                { "Controller", $"{controllerBase.Role}" },
                { "App", $"{controllerBase.GetType().Name}" },
                { "User", _user },
                { "Password", _password }
            };
            _headerHandle?.Invoke(header);
            return header;
        }

        private static string SerializeHeader(Header header)
        {
            // Only an exact-case "Password" key is masked as ***; all other entries, including any
            // added by hooks, are logged as they are.
            var safe = header.ToDictionary(kv => kv.Key, kv => kv.Key == "Password" ? "***" : kv.Value);
            return System.Text.Json.JsonSerializer.Serialize(safe);
        }

        public async Task<IPacketReaderConnection> CreateCommandChannel<T>(T app, PacketCreator creator = null, Action<Header> headerHandle = null) where T : RemotelyOSCommandController
        {
            var header = CreateHeader(app);
            headerHandle?.Invoke(header);
            // Each connection gets a fresh context: the given creator or a new DefaultCreator, and
            // a logger named after app.Name.
            var conn = await _clientProvider.CreateConnection(new NetworkClientContext()
            {
                Header = header,
                PacketCreator = creator ?? new DefaultCreator(),
                Logger = _loggerFactory.CreateLogger(app.Name)
            }, _host, _port, app);
            _logger?.Info($"app:{app.Name} {nameof(CreateCommandChannel)} id:{conn.ConnectionId} header:{SerializeHeader(header)}");
            return conn;
        }

        public async Task<IPacketReaderConnection> CreatePublishbeChannel<T>(T app, PacketCreator creator = null, Action<Header> headerHandle = null) where T : RemotelyOSPublishController
        {
            var header = CreateHeader(app);
            headerHandle?.Invoke(header);
            var publish = await _clientProvider.CreateConnection(new NetworkClientContext()
            {
                Header = header,
                PacketCreator = creator ?? new DefaultCreator(),
                Logger = _loggerFactory.CreateLogger(app.Name)
            }, _host, _port, app);
            _logger?.Info($"app:{app.Name} {nameof(CreatePublishbeChannel)} id:{publish.ConnectionId} header:{SerializeHeader(header)}");
            return publish;
        }

        public async Task<IPacketReaderConnection> CreateSubscribeChannel<T>(T app, long id, PacketCreator creator = null, Action<Header> headerHandle = null) where T : RemotelyOSSubscribeController
        {
            var header = CreateHeader(app);
            headerHandle?.Invoke(header);
            // Set after both hooks, so neither hook can replace the target publish id.
            header["PublishId"] = id.ToString();
            var sub = await _clientProvider.CreateConnection(new NetworkClientContext()
            {
                Header = header,
                PacketCreator = creator ?? new DefaultCreator(),
                Logger = _loggerFactory.CreateLogger(app.Name)
            }, _host, _port, app);
            _logger?.Info($"app:{app.Name} {nameof(CreateSubscribeChannel)} id:{sub.ConnectionId} sub:{id} header:{SerializeHeader(header)}");
            return sub;
        }
    }
}
