using System;
using System.Threading.Tasks;
using RemotelyOS7.Core.Enums;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 通讯协议
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// 状态存储
        /// </summary>
        Store Store { get; internal set; }
        /// <summary>
        /// 声明协议类型
        /// </summary>
        ControlleRole Role { get; }
        /// <summary>
        /// 日志记录器
        /// </summary>
        ILogger Logger { get; }
        /// <summary>
        /// 会话集合
        /// </summary>
        ISessionCollection AllSessions { get; internal set; }
        /// <summary>
        /// 连接
        /// </summary>
        IPacketReaderConnection Connection { get; internal set; }
        /// <summary>
        /// 开始事件
        /// </summary>
        event EventHandler? OnStartEventHandler;
        /// <summary>
        /// 停止事件
        /// </summary>
        event EventHandler? OnStopEventHandler;
        /// <summary>
        /// 启动协议
        /// <br/>
        /// 包容错处理
        /// </summary>
        Task OnStart();
        /// <summary>
        /// 关闭协议
        /// <br/>
        /// 包容错处理
        /// </summary>
        Task OnStop();
        /// <summary>
        /// 信息包响应
        /// </summary>
        Task OnPacketHandle(IPacketReader dataPacket);
    }
}
