/*
 * Default unencrypted framing. It supplies plain builders and readers, and a head reader that
 * pulls the fixed prefix, the variable-size header and the body length from the connection before
 * any body bytes are read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 默认包创建器
    /// </summary>
    public class DefaultCreator : PacketCreator
    {
        /// <summary>
        /// 创建一个包生产器
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <param name="target"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public override IPacketBuilder NewPacketBuilder(int messageId, Switch switchs, QoS qoS, long target, byte[] body)
        {
            return new PacketBuilder(messageId, switchs, qoS, target, body);
        }
        protected override IPacketReader NewPacketReader(byte[] head, IConnection connection)
        {
            return new PacketReader(head, connection);
        }
        /// <exception cref="NetworkConnectException"></exception>
        /// <exception cref="Exception"></exception>
        protected override async Task<byte[]> AcquireHead(IConnection connection)
        {
            //读取包头 8字节表达包体结束 8表达请求头大小
            //包ID4Byte
            //校验和2Byte
            //包头大小2Byte
            //数据包全部大小4Byte
            var head = new List<byte>();
            // The first 8 bytes are a 2-byte checksum, a 4-byte message id and a 2-byte header
            // size at offset 6.
            var temp = await ReadAsync(connection, 8);
            ushort size = BitConverter.ToUInt16(temp, 6);
            // An oversized header is rejected before any more bytes are read, as
            // NetworkPacketLimitException.
            if (size > 1024)
            {
                throw new NetworkPacketLimitException($"{size} headSize Limit!");
            }
            head.AddRange(temp);
            // The extra 4 bytes are the body length; e.g. a header size of 18 reads 22 more bytes
            // for a 30-byte head, which PacketReader then parses.
            head.AddRange(await ReadAsync(connection, size + 4));
            return head.ToArray();
        }
        /// <summary>
        /// 读取一个长度的数据
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private async Task<byte[]> ReadAsync(IConnection connection, int size)
        {
            var offset = 0;
            var head = new byte[size];
            // This loops because a read may return fewer bytes than asked for; a zero-length read
            // is treated as a closed connection.
            while (offset < head.Length)
            {
                var len = await connection.ReadAsync(head, offset, head.Length - offset);
                if (len > 0)
                {
                    offset += len;
                }
                else
                {
                    throw new NetworkConnectException("channel is disconnect");
                }
            }
            return head;
        }
    }
}
