using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 数组包创建器
    /// </summary>
    public abstract class PacketCreator
    {
        /// <summary>
        /// 等待读取包
        /// </summary>
        /// <returns></returns>
        public async Task<IPacketReader?> AcquireNextPacket(IConnection connection, bool readonlyHead = false, CancellationToken? token = default)
        {
            // Errors while reading the header, such as a disconnect or a size limit, are not
            // caught and reach the caller.
            var head = await AcquireHead(connection);
            // With readonlyHead the body is still unread on the connection. The caller must drain
            // it with WaitReadToEndAsync before the next call, or the next header read will
            // consume body bytes.
            var packet = NewPacketReader(head, connection);
            //创建发送者
            if (!readonlyHead)
            {
                if(!await packet.WaitReadToEndAsync(token??CancellationToken.None))
                {
                    // Null means the body could not be read in full, through a disconnect or
                    // cancellation.
                    return null;
                }
            }
            return packet;
        }


        /// <summary>
        /// 新建一个包装建器
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <param name="target"></param>
        /// <param name="body"></param>
        public abstract IPacketBuilder NewPacketBuilder(int messageId, Switch switchs, QoS qoS, long target, byte[] body);
        /// <param name="head"></param>
        /// <param name="connection"></param>
        protected abstract IPacketReader NewPacketReader(byte[] head, IConnection connection);

        /// <summary>
        /// 从连接中获取包头
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        protected abstract Task<byte[]> AcquireHead(IConnection connection);

    }
}
