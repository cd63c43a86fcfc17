/*
 * Builds an outgoing unencrypted packet: the header bytes start empty and are produced from a
 * NormHeader only when ToBuffer is called.
 */
using System;
using System.Collections.Generic;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 包构建器
    /// </summary>
    public class PacketBuilder : DataPacket, IPacketBuilder
    {
        private readonly NormHeader header;
        /// <summary>
        /// 创建一个包构建器
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <param name="target"></param>
        /// <param name="body"></param>
        public PacketBuilder(int messageId, Switch switchs, QoS qoS, long target, byte[] body) : base(messageId, Array.Empty<byte>(), body)
        {
            header = new NormHeader(switchs, qoS, target);
        }
        /// <summary>
        /// 将数据包转换为字节数组
        /// </summary>
        public virtual byte[] ToBuffer()
        {
            // The layout is checksum(2) | message id(4) | header length(2) | header | body
            // length(4) | body; e.g. 12 header bytes and a 5-byte body give 29 bytes.
            var bodys = new List<byte>();
            //添加包ID
            bodys.AddRange(BitConverter.GetBytes(MessageId));
            //添加包头
            this.Header = HeaderUtils.ToHeaderData(header);
            bodys.AddRange(BitConverter.GetBytes((ushort)this.Header.Length));
            bodys.AddRange(this.Header);
            //表达数据总长度
            bodys.AddRange(BitConverter.GetBytes(this.Buffer.Length));
            //添加数据长度
            bodys.AddRange(this.Buffer);
            // 计算数据包校验位
            ushort code = CommonUtils.CheckDigit(bodys.ToArray(), 0, bodys.Count);
            // The checksum covers every byte after it, so it is computed over the finished list
            // and then inserted at the front.
            bodys.InsertRange(0, BitConverter.GetBytes(code));
            return bodys.ToArray();
        }
    }
}
