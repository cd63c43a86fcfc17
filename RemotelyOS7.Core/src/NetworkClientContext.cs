namespace RemotelyOS7.Core
{
    /// <summary>
    /// 客户端参数
    /// </summary>
    public class NetworkClientContext
    {
        /// <summary>
        /// 连接消息头
        /// </summary>
        public required Header Header { get; set; }
        /// <summary>
        /// 包创建器
        /// </summary>
        public required PacketCreator PacketCreator { get; set; }
        /// <summary>
        /// 日志记录器
        /// </summary>
        public ILogger? Logger { get; set; }
        /// <summary>
        /// 是否只读取包头
        /// </summary>
        public bool PacketReadOnlyHead { get; set; }
    }
}
