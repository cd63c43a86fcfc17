/*
 * Base packet header carrying the transmit switch, QoS and target id, written as 1 + 1 + 8 bytes
 * and read back in that order.
 */
using System;
using System.Collections.Generic;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 数据包头
    /// </summary>
    public class NormHeader: HeaderBase
    {
        public NormHeader() { }
        /// <summary>
        /// 创建一个数据包头
        /// </summary>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <param name="target"></param>
        public NormHeader(Switch switchs, QoS qoS,long target)
        {
            this.Switchs = switchs;
            this.QoS = qoS;
            this.Target = target;
        }
        /// <summary>
        /// 交易传输
        /// </summary>
        public Switch Switchs { get; private set; }
        /// <summary>
        /// 承载的服务质量<see langword="QoS1"/>：一定每个消息都可达<b>|</b><see langword="QoS0"/>：最多后到先到
        /// </summary>
        public QoS QoS { get; private set; }
        /// <summary>
        /// 消息目标地址
        /// </summary>
        public long Target { get; private set; }
        public override bool FromBuffer(byte[] header)
        {
            
            // Reads start at Index and advance it by 10 in total, leaving it positioned for
            // subclass fields such as AESHeader's two sizes.
            Switchs = (Switch)header[this.Index];
            this.Index++;
            this.QoS = (QoS)header[this.Index];
            this.Index++;
            Target = BitConverter.ToInt64(header, Index);
            this.Index += 8;
            return true;
        }
        public override List<byte> ToBytes()
        {
            // Each enum is cast to a single byte, so only its low 8 bits are written.
            var bodys = new List<byte>() { (byte)Switchs, (byte)QoS };
            bodys.AddRange(BitConverter.GetBytes(Target));
            return bodys;
        }
    }
}
