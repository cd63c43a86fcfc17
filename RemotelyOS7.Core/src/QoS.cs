namespace RemotelyOS7.Core
{
    /// <summary>
    /// 数据包服务
    /// </summary>
    public enum QoS : byte
    {
        /// <summary>
        /// 不需要保证标识
        /// </summary>
        QoS0,

        /// <summary>
        /// 超时重发
        /// </summary>
        QoS1,

        /// <summary>
        /// 超时+阻塞
        /// </summary>
        QoS2,

        /// <summary>
        /// 至少一次：超时重发
        /// </summary>
        LeastOnce = QoS1,

        /// <summary>
        /// 接收
        /// </summary>
        Receive = 3
    }
}
