/*
 * Parses a received packet head into message id, header and body size, then fills the body from
 * the connection. WaitReadToEndAsync pulls the remaining body bytes under a semaphore and raises
 * OnReading for each chunk. ReadAsync lets other code wait until a given range has been filled.
 * Offset counts body bytes received, and IsCompleted turns true once it reaches Length.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 数据包读取实现
    /// </summary>
    public class PacketReader : DataPacket, IPacketReader
    {
        private readonly byte[] _head;
        private readonly IConnection _connection;
        private ushort _sum;

        /// <param name="head"></param>
        /// <param name="connection"></param>
        public PacketReader(byte[] head, IConnection connection)
        {
            // The head has the layout produced by DefaultCreator.AcquireHead: checksum, message
            // id, header length, header bytes, body length.
            int offset = 0;
            _sum = BitConverter.ToUInt16(head, offset);
            offset += 2;
            MessageId = BitConverter.ToInt32(head, offset);
            offset += 4;
            ushort headLen = BitConverter.ToUInt16(head, offset);
            offset += 2;
            if (headLen > 1024)
            {
                throw new NetworkPacketLimitException($"PacketReader Header limit ERROR ******************* size{headLen}");
            }
            Header = new byte[headLen];
            Array.Copy(head, offset, Header, 0, headLen);
            offset += headLen;
            int size = BitConverter.ToInt32(head, offset);
            offset += 4;
            // The body size is capped at 10485760 bytes before allocating; zero or a negative size
            // gives an empty body, so the packet counts as complete at once.
            if (size > 10485760)
            {
                Console.WriteLine($"******************* size{size} LIMIT _sum:{_sum} m:{MessageId}");
                throw new NetworkPacketLimitException($"PacketReader ERROR ******************* size{size}");
            }
            if (size > 0)
            {
                Buffer = new byte[size];
            }
            else
            {
                Buffer = Array.Empty<byte>();
            }
            _head = head;
            _connection = connection;
        }

        /// <summary>
        /// 获取数据包头的部分数据不保证完整数据
        /// </summary>
        /// <returns></returns>
        public byte[] GetPacketHeadData()
        {
            return _head;
        }
        public IConnection Connection => _connection;

        /// <summary>
        /// 当接收到后续数据后
        /// </summary>
        public event EventHandler<int>? OnReading;
        /// <summary>
        /// 表达交易数据是否完整
        /// </summary>
        public bool IsCompleted => Offset >= Length;

        /// <summary>
        /// 请求数据
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <param name="token"></param>
        public virtual Task<int> ReadAsync(int offset, int length, CancellationToken token)
        {
            // Nothing is copied here: the method polls every 50 ms until Offset covers offset +
            // length and then returns length. A range past Length throws at once, and cancellation
            // surfaces as an exception from Task.Delay.
            if (offset + length > Length)
            {
                throw new IndexOutOfRangeException($"{length}");
            }
            return Task.Run<int>(async () =>
            {
                while (this.Offset < offset + length)
                {
                    await Task.Delay(50, token);
                }
                return length;
            });
        }
        private readonly SemaphoreSlim _slimlock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// 从初始读取对应长度的数据
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public virtual async Task<bool> WaitReadToEndAsync(CancellationToken token)
        {
            var locked = false;
            try
            {
                // The semaphore serializes callers; a later caller finds Offset already at Length
                // and returns true without reading.
                await _slimlock.WaitAsync(token);
                locked = true;
                while (this.Offset < Length)
                {
                    int len = await _connection.ReadAsync(Buffer, Offset, Length - Offset);
                    if (len > 0)
                    {
                        this.Offset += len;
                        // The base loop reports the size of each chunk just read.
                        this.RaiseOnReading(len);
                        token.ThrowIfCancellationRequested();
                    }
                    else
                    {
                        throw new NetworkConnectException($"ReadAsync len=0 err :OFFSET:{Offset} Length:{Length}");
                    }
                }
                return true;
            }
            catch 
            {
            }
            finally 
            {
                if (locked)
                {
                    _slimlock.Release();
                }
            }
            // This is reached only when an exception, including a disconnect or a cancellation,
            // was swallowed by the catch above.
            return false;
        }

        /// <param name="len"></param>
        protected void RaiseOnReading(int len)
        {
            this.OnReading?.Invoke(this, len);
        }
    }
}
