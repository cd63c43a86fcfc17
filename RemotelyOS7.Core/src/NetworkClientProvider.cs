using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using RemotelyOS7.Core.Models;
using RemotelyOS7.Core.Utils;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 客户端网络提供者
    /// </summary>
    public abstract class NetworkClientProvider : INetworkClientProvider, IDataHandler
    {
        public ILoggerFactory LoggerFactory { get; } = new DefaultLoggerFactory();
        public SessionCollection AllSessions { get; } = new SessionCollection();

        /// <summary>
        /// 建立底层连接
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        protected abstract Task<IConnection> GetConnetion(string host, int port, CancellationToken token);
        public abstract bool Run();
        public abstract bool Stop();

        /// <summary>
        /// 连接服务端，发送消息头完成授权，然后绑定控制器并启动读取
        /// </summary>
        /// <exception cref="NetworkConnetionAuthorizationException">服务端拒绝</exception>
        public async Task<IPacketReaderConnection> CreateConnection(NetworkClientContext options, string host, int port,
            IController controller, CancellationToken? token = null)
        {
            // The connection is opened outside the try, so a failure here has nothing to close.
            var connection = await GetConnetion(host, port, token ?? CancellationToken.None);
            long id = 0;
            try
            {
                var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(options.Header));
                // The handshake packet carries the JSON header with a random message id and target
                // 0.
                var request = options.PacketCreator.NewPacketBuilder(CommonUtils.GenerateId(), Switch.None, QoS.QoS1, 0, body).ToBuffer();
                await connection.WriteAsync(request, 0, request.Length);
                // A missing reply is treated as a broken handshake.
                var reply = await options.PacketCreator.AcquireNextPacket(connection, false, token)
                    ?? throw new NetworkConnectException("authorization response is broken");
                var response = reply.Buffer.Deserialize<AuthorizationResponse>();
                if (!response.Status)
                {
                    throw new NetworkConnetionAuthorizationException(response.Message);
                }
                // The server-assigned id becomes the session key, and it stays 0 if authorization
                // fails first.
                id = response.Id;
                var packetConnection = new PacketReaderConnection(connection, id, this, options);
                // The session is joined before OnStart so the controller can find it, and reading
                // starts only after that.
                AllSessions.Join(controller, packetConnection);
                await controller.OnStart();
                // The read loop is not awaited, so this method returns while reading continues in
                // the background.
                _ = packetConnection.RunAsync();
                return packetConnection;
            }
            catch
            {
                // This undoes the join, closes the connection and rethrows the original exception.
                AllSessions.TryRemove(id, out _);
                await connection.Close();
                throw;
            }
        }

        Task IDataHandler.OnPacketHandle(IPacketReaderConnection connection, IPacketReader dataPacket)
        {
            // Packets for a connection without a session are dropped.
            return AllSessions.TryGetValue(connection.ConnectionId, out var session)
                ? session.Controller.OnPacketHandle(dataPacket)
                : Task.CompletedTask;
        }

        Task IDataHandler.OnDisconnected(IPacketReaderConnection connection)
        {
            return AllSessions.Leave(connection);
        }
    }
}
