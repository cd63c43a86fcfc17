/*
 * Extends the normal packet header with two 32-bit fields for the AES packet path: the original
 * body length and the length of the encrypted leading part. The fields are written after the base
 * fields in the same order they are read back.
 */
using System;
using System.Collections.Generic;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 数据包头
    /// </summary>
    public class AESHeader : NormHeader
    {
        public AESHeader() { }
        /// <summary>
        /// 创建一个数据包头
        /// </summary>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <param name="target"></param>
        /// <param name="sourceSize"></param>
        /// <param name="partSize"></param>
        public AESHeader(Switch switchs, QoS qoS, long target, int sourceSize, int partSize) : base(switchs, qoS, target)
        {
            SourceSize = sourceSize;
            PartSize = partSize;
        }
        public int SourceSize { get; private set; }
        public int PartSize { get; private set; }

        public override bool FromBuffer(byte[] header)
        {
            base.FromBuffer(header);
            // base.FromBuffer has already advanced Index past the switch, QoS and target bytes, so
            // these reads continue right after them; ToBytes must append in exactly this order for
            // the two sides to agree.
            SourceSize = BitConverter.ToInt32(header, Index);
            Index += 4;
            PartSize = BitConverter.ToInt32(header, Index);
            Index += 4;
            return true;
        }
        public override List<byte> ToBytes()
        {
            var bodys = base.ToBytes();
            bodys.AddRange(BitConverter.GetBytes(SourceSize));
            bodys.AddRange(BitConverter.GetBytes(PartSize));
            return bodys;
        }
    }
}
