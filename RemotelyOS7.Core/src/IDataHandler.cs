using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 数据处理器
    /// </summary>
    public interface IDataHandler
    {
        /// <summary>
        /// 信息包响应
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="dataPacket"></param>
        /// <returns></returns>
        Task OnPacketHandle(IPacketReaderConnection connection, IPacketReader dataPacket);
        /// <summary>
        /// 断开连接
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        Task OnDisconnected(IPacketReaderConnection connection);
    }
}
