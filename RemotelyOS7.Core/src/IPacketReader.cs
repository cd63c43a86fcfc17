using System;
using System.Threading;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 信息包解析器
    /// </summary>
    public interface IPacketReader : IDataPacket
    {
        /// <summary>
        /// 读取进度事件
        /// </summary>
        event EventHandler<int>? OnReading;
        /// <summary>
        /// 连接
        /// </summary>
        IConnection Connection { get; }

        /// <summary>
        /// 返回可重放的数据头
        /// </summary>
        /// <returns></returns>
        byte[] GetPacketHeadData();

        /// <summary>
        /// 读取结束
        /// </summary>
        bool IsCompleted { get; }

        /// <summary>
        /// 异步读取数据块
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<int> ReadAsync(int offset, int length, CancellationToken token);

        /// <summary>
        /// 等待读取结束
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<bool> WaitReadToEndAsync(CancellationToken token);
    }
}
