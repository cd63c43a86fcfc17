using System;
using System.Threading.Tasks;
using RemotelyOS7.Core.Enums;
using RemotelyOS7.Core.Models;
using RemotelyOS7.Core.Utils;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 服务端网络提供者
    /// </summary>
    public abstract class NetworkServerProvider : INetworkServerProvider, IDataHandler
    {
        private readonly ILogger logger;

        /// <summary>
        /// 创建服务端网络提供者
        /// </summary>
        /// <param name="options"></param>
        protected NetworkServerProvider(NetworkServerContext options)
        {
            Options = options;
            // Property initializers run before the constructor body, so LoggerFactory is already
            // set here.
            logger = LoggerFactory.CreateLogger(nameof(NetworkServerProvider));
        }

        /// <summary>
        /// 服务端参数
        /// </summary>
        public NetworkServerContext Options { get; }
        public ILoggerFactory LoggerFactory { get; } = new DefaultLoggerFactory();
        public SessionCollection AllSessions { get; } = new SessionCollection();
        public event EventHandler<IPacketReaderConnection>? OnAcceptConnection;
        public event EventHandler<IPacketReaderConnection>? OnDisconnectedConnection;
        public abstract bool Run();
        public abstract bool Stop();

        /// <summary>
        /// 处理新连接：读取消息头，校验用户，创建控制器与会话，回复授权结果后开始读取
        /// </summary>
        /// <param name="connection"></param>
        protected async Task OnAcceptHandle(IConnection connection)
        {
            try
            {
                // A null PacketCreator throws here, and the catch below logs it and closes the
                // connection.
                var creator = Options.PacketCreator!;
                var packet = await creator.AcquireNextPacket(connection);
                // The first packet must be a JSON object header. Otherwise the connection is
                // closed without any reply.
                if (packet == null || !HeaderParser.TryParse(packet, out var header))
                {
                    await connection.Close();
                    return;
                }
                string? message = null;
                IController? controller = null;
                // User and Password must both be present and match exactly, using ordinal string
                // comparison.
                if (!header.TryGetValue("User", out var user) || user != Options.User ||
                    !header.TryGetValue("Password", out var password) || password != Options.Password)
                {
                    message = "user or password is wrong";
                }
                else if ((controller = CreateController(header)) == null)
                {
                    message = "unknown controller";
                }
                // Refused connections still get a packet connection so the refusal reply can be
                // sent on it.
                long id = connection.ConnectionId;
                var packetConnection = new PacketReaderConnection(connection, id, this, new NetworkClientContext
                {
                    Header = header,
                    PacketCreator = creator,
                    Logger = LoggerFactory.CreateLogger(controller?.Role.ToString() ?? nameof(ControlleRole.None))
                });
                // 持有发送锁直到授权回复写出，保证回复是连接上的第一个包
                await ((IPacketReaderConnection)packetConnection).SendTryLock(async () =>
                {
                    if (controller != null)
                    {
                        // The session is joined before OnStart. If OnStart throws, the session is
                        // removed and its message becomes the refusal reason.
                        AllSessions.Join(controller, packetConnection);
                        try
                        {
                            await controller.OnStart();
                        }
                        catch (Exception ex)
                        {
                            AllSessions.TryRemove(id, out _);
                            message = ex.Message;
                        }
                    }
                    // Status is true only when no message was set. The reply reuses the request's
                    // MessageId.
                    var response = new AuthorizationResponse { Id = id, Status = message == null, Message = message ?? string.Empty };
                    var reply = creator.NewPacketBuilder(packet.MessageId, Switch.None, QoS.QoS1, 0, response.Serialize()).ToBuffer();
                    await connection.WriteAsync(reply, 0, reply.Length);
                });
                // On refusal the reply has already been written, so the connection can be closed
                // right after.
                if (message != null)
                {
                    logger.Warn($"refused connection {id}: {message}");
                    await connection.Close();
                    return;
                }
                OnAcceptConnection?.Invoke(this, packetConnection);
                // Awaited, so this method lasts as long as the connection is read.
                await packetConnection.RunAsync();
            }
            catch (Exception ex)
            {
                // Any failure during the handshake or reading is logged and the connection is
                // closed.
                logger.Error($"{nameof(OnAcceptHandle)} error:{ex.Message}");
                await connection.Close();
            }
        }

        private IController? CreateController(Header header)
        {
            header.TryGetValue("Controller", out var name);
            // Parsing is case-sensitive and also accepts numeric strings. A missing or unknown
            // name leaves role at its zero value.
            Enum.TryParse<ControlleRole>(name, out var role);
            return role switch
            {
                ControlleRole.Command => Options.CommandControllerFactory?.Invoke(header),
                ControlleRole.Publish => new PublishController(),
                ControlleRole.Subscribe => new SubscribeController(),
                _ => null,
            };
        }

        Task IDataHandler.OnPacketHandle(IPacketReaderConnection connection, IPacketReader dataPacket)
        {
            if (!AllSessions.TryGetValue(connection.ConnectionId, out var session))
            {
                return Task.CompletedTask;
            }
            // Transit controllers, which include every CommandController, are driven through
            // OnTransitHandle instead of OnPacketHandle.
            return session.Controller is PacketTransitController transit
                ? transit.OnTransitHandle(dataPacket)
                : session.Controller.OnPacketHandle(dataPacket);
        }

        async Task IDataHandler.OnDisconnected(IPacketReaderConnection connection)
        {
            // The session is removed before subscribers are told of the disconnect.
            await AllSessions.Leave(connection);
            OnDisconnectedConnection?.Invoke(this, connection);
        }
    }
}
