/*
 * Holds a packet's message id, raw header bytes, body buffer and receive offset, shared by
 * builders and readers, which set them through the protected setters.
 */
using System;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 数据包
    /// </summary>
    public class DataPacket : IDataPacket
    {
        private int _messageId;
        /// <summary>
        /// Marked volatile because PacketReader.ReadAsync polls Offset from another task while the
        /// read loop advances it.
        /// </summary>
        private volatile int _offset;
        private byte[] _buffer;
        private byte[] _head;
        public int MessageId { get => _messageId; protected set => _messageId = value; }

        public virtual byte[] Buffer { get => _buffer; protected set => _buffer = value; }

        public virtual byte[] Header { get => _head; protected set => _head = value; }

        public virtual int Offset { get => _offset; protected set => _offset = value; }
        /// <summary>
        /// Length is derived from Buffer, so a subclass that overrides Buffer changes Length too.
        /// </summary>
        public virtual int Length => Buffer.Length;
        /// <param name="messageId"></param>
        /// <param name="header"></param>
        /// <param name="payload"></param>
        public DataPacket(int messageId, byte[] header, byte[] payload)
        {
            _messageId = messageId;
            _head = header;
            _buffer = payload;
        }
        public DataPacket()
        {

        }
    }
}
