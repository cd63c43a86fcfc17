namespace RemotelyOS7.Core
{
    /// <summary>
    /// 信息包构建器
    /// </summary>
    public interface IPacketBuilder:IDataPacket
    {
        /// <summary>
        /// 返回一个信息包裸数据
        /// </summary>
        /// <returns></returns>
        byte[] ToBuffer();
    }
}
