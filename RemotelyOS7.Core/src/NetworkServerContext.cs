using System;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 服务端参数
    /// </summary>
    public class NetworkServerContext
    {
        /// <summary>
        /// 监听地址
        /// </summary>
        public string? Host { get; set; }
        /// <summary>
        /// 监听端口
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// 等待队列长度
        /// </summary>
        public int Backlog { get; set; } = 100;
        /// <summary>
        /// 包创建器
        /// </summary>
        public PacketCreator? PacketCreator { get; set; }
        /// <summary>
        /// 允许的用户
        /// </summary>
        public string? User { get; set; }
        /// <summary>
        /// 允许的密码
        /// </summary>
        public string? Password { get; set; }
        /// <summary>
        /// 命令控制器工厂
        /// </summary>
        public Func<Header, CommandController>? CommandControllerFactory { get; set; }
    }
}
