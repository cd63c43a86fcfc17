using System;
using System.Threading.Tasks;
using RemotelyOS7.Core.Enums;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 控制器基类
    /// </summary>
    public abstract class PacketControllerBase : IController
    {
        /// <summary>
        /// 状态存储
        /// </summary>
        public Store Store { get; private set; } = new Store();
        /// <summary>
        /// The explicit setter lets SessionCollection.Join swap in a fresh store, while the public
        /// property stays read-only for everyone else.
        /// </summary>
        Store IController.Store { get => Store; set => Store = value; }
        /// <summary>
        /// 声明协议类型
        /// </summary>
        public abstract ControlleRole Role { get; }
        /// <summary>
        /// 日志记录器，取自连接的客户端参数
        /// </summary>
        public ILogger Logger => Connection?.ClientContext.Logger!;
        /// <summary>
        /// 会话集合
        /// </summary>
        ISessionCollection IController.AllSessions { get; set; } = new SessionCollection();
        /// <summary>
        /// 连接
        /// </summary>
        public IPacketReaderConnection Connection { get; private set; } = null!;
        /// <summary>
        /// Connection stays null until Join sets it through this interface, so Logger is null
        /// before that.
        /// </summary>
        IPacketReaderConnection IController.Connection { get => Connection; set => Connection = value; }
        /// <summary>
        /// 开始事件
        /// </summary>
        public event EventHandler? OnStartEventHandler;
        /// <summary>
        /// 停止事件
        /// </summary>
        public event EventHandler? OnStopEventHandler;

        /// <summary>
        /// 启动协议
        /// </summary>
        public virtual Task OnStart()
        {
            // Handlers run synchronously, before the completed task is returned.
            OnStartEventHandler?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// 关闭协议
        /// </summary>
        public virtual Task OnStop()
        {
            OnStopEventHandler?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// 信息包响应
        /// </summary>
        public abstract Task OnPacketHandle(IPacketReader dataPacket);
    }
}
