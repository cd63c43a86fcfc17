namespace RemotelyOS7.Core
{
    /// <summary>
    ///     数据包
    /// </summary>
    public interface IDataPacket
    {
        /// <summary>
        ///     消息ID
        /// </summary>
        int MessageId { get; }

        /// <summary>
        ///     包头
        /// </summary>
        byte[] Header { get; }

        /// <summary>
        ///     数据区
        /// </summary>
        byte[] Buffer { get; }

        /// <summary>
        ///     数据区指针
        /// </summary>
        int Offset { get; }

        /// <summary>
        ///     包大小-Offset 等于数据区长度
        /// </summary>
        int Length { get; }
    }
}
