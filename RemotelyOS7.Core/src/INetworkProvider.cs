using System;
using System.Threading;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 网络提供者接口
    /// </summary>
    public interface INetworkProvider
    {
        /// <summary>
        /// 日志记录器工厂
        /// </summary>
        ILoggerFactory LoggerFactory { get; }
        /// <summary>
        /// 收集所有会话关系
        /// </summary>
        SessionCollection AllSessions { get; }
        /// <summary>
        /// 启用服务
        /// </summary>
        /// <returns></returns>
        bool Run();
        /// <summary>
        /// 停止服务
        /// </summary>
        /// <returns></returns>
        bool Stop();
    }

    /// <summary>
    /// 网络提供者接口
    /// </summary>
    public interface INetworkClientProvider : INetworkProvider
    {
        /// <summary>
        /// 创建网络会话对象
        /// </summary>
        /// <returns></returns>
        Task<IPacketReaderConnection> CreateConnection(NetworkClientContext options, string host, int port,
            IController controller, CancellationToken? token);
    }

    /// <summary>
    /// 网络提供者接口
    /// </summary>
    public interface INetworkServerProvider : INetworkProvider
    {
        /// <summary>
        /// 接收到连接事件
        /// </summary>
        event EventHandler<IPacketReaderConnection> OnAcceptConnection;
        /// <summary>
        /// 断开连接事件
        /// </summary>
        event EventHandler<IPacketReaderConnection> OnDisconnectedConnection;
    }
}
