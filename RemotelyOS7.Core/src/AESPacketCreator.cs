/*
 * Adds AES encryption to the packet path: the creator hands out builders and readers that share
 * one key and one encryption size. A builder encrypts only the first encrypSize bytes of the body,
 * or the whole body when it is shorter, and keeps the rest as plain bytes. It records both the
 * original length and the ciphertext length in an AESHeader. A reader first reads exactly that
 * many ciphertext bytes and decrypts them into the front of a buffer sized to the original length.
 * The base reader then fills the remainder from the connection, so both ends must be built with
 * the same key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// AES加密数据包创建器
    /// </summary>
    public class AESPacketCreator : DefaultCreator
    {
        private readonly string key;
        private readonly int encrypSize;
        public const int PartSize = 100;
        /// <summary>
        /// 创建一个包头版本加密的创建器
        /// </summary>
        /// <param name="key">加密的<see cref="key"/>最大32位</param>
        /// <param name="encrypSize">加密大小必须大于32</param>
        public AESPacketCreator(string key, int encrypSize)
        {
            // The key is forced to exactly 32 characters: shorter keys are padded with 'X' and
            // longer ones are cut, e.g. "abc" becomes "abc" followed by 29 'X' characters.
            this.key = AdjustStringLength(key, 32, 'X');
            this.encrypSize = encrypSize;
        }
        private string AdjustStringLength(string input, int targetLength, char paddingChar)
        {
            if (input.Length < targetLength)
            {
                // 长度不足，使用指定的字符进行填充
                return input.PadRight(targetLength, paddingChar);
            }
            else if (input.Length > targetLength)
            {
                // 长度超过，截取指定长度的子字符串
                return input.Substring(0, targetLength);
            }
            else
            {
                // 长度正好等于目标长度，直接返回原始字符串
                return input;
            }
        }
        /// <summary>
        /// 创建加密包构建器
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <param name="target"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public override IPacketBuilder NewPacketBuilder(int messageId, Switch switchs, QoS qoS, long target, byte[] body)
        {
            // The builder receives the already adjusted 32-character key, so it encrypts with the
            // same key a reader from an equally configured creator uses.
            return new AESPacketBuilder(messageId, switchs, qoS, target, body, key, encrypSize);
        }
        protected override IPacketReader NewPacketReader(byte[] head, IConnection connection)
        {
            // The reader gets the same adjusted key, which is what lets it decrypt what a matching
            // builder produced.
            return new AESPacketReader(head, connection, key, encrypSize);
        }
        
    }

    /// <summary>
    /// AES加密包构建
    /// </summary>
    public class AESPacketBuilder : PacketBuilder
    {
        private readonly string key;
        private readonly int size;
        private readonly AESHeader header;
        private readonly byte[] block;
        /// <summary>
        /// 创建一个AES包构建器
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="switchs"></param>
        /// <param name="qoS"></param>
        /// <param name="target"></param>
        /// <param name="body"></param>
        /// <param name="key">加密的<see cref="key"/>最大32位</param>
        /// <param name="size">加密大小必须大于32</param>
        public AESPacketBuilder(int messageId, Switch switchs, QoS qoS, long target, byte[] body, string key, int size) : base(messageId, switchs, qoS, target, body)
        {
            // len is the plain body length; it is stored as SourceSize so the reader can size its
            // buffer before it decrypts anything.
            var len = body.Length;
            var encrylen = 0;

            var bodys = new List<byte>();
            // Example with size 64: a 100-byte body has bytes 0 to 63 encrypted and bytes 64 to 99
            // appended unencrypted, while a 40-byte body is encrypted whole and nothing follows.
            if (body.Length >= size)
            {
                var datas = EncryptionUtils.EncryptionAES_ECB(this.Buffer, 0, size, key);
                bodys.AddRange(datas);
                // encrylen is the ciphertext length as returned, which may differ from size; it
                // becomes PartSize so the reader knows exactly how many bytes to read before
                // decrypting.
                encrylen = datas.Length;
                // this.Buffer is the plain body given to the base constructor, so this copies its
                // unencrypted tail after the first size bytes.
                datas = new byte[this.Buffer.Length - size];
                Array.Copy(this.Buffer, size, datas, 0, datas.Length);
                bodys.AddRange(datas);
            }
            else
            {
                var datas = EncryptionUtils.EncryptionAES_ECB(this.Buffer, 0, this.Buffer.Length, key);
                bodys.AddRange(datas);
                encrylen = datas.Length;
            }
            // block, not Buffer, is what ToBuffer sends; Buffer still holds the plain body.
            this.block = bodys.ToArray();
            this.header = new AESHeader(switchs, qoS, target, len, encrylen);
            this.key = AdjustStringLength(key, 32, 'X');
            this.size = size;

        }
        private string AdjustStringLength(string input, int targetLength, char paddingChar)
        {
            if (input.Length < targetLength)
            {
                // 长度不足，使用指定的字符进行填充
                return input.PadRight(targetLength, paddingChar);
            }
            else if (input.Length > targetLength)
            {
                // 长度超过，截取指定长度的子字符串
                return input.Substring(0, targetLength);
            }
            else
            {
                // 长度正好等于目标长度，直接返回原始字符串
                return input;
            }
        }
        /// <summary>
        /// 将数据包转换为字节数组
        /// </summary>
        public override byte[] ToBuffer()
        {
            // Same framing as PacketBuilder.ToBuffer, except that the AES header is written and
            // the length field is the block length (ciphertext plus plain tail), not SourceSize.
            var bodys = new List<byte>();
            //添加包ID
            bodys.AddRange(BitConverter.GetBytes(MessageId));
            //添加包头
            this.Header = HeaderUtils.ToHeaderData(header);
            bodys.AddRange(BitConverter.GetBytes((ushort)this.Header.Length));
            bodys.AddRange(this.Header);
            //表达数据总长度
            bodys.AddRange(BitConverter.GetBytes(this.block.Length));
            //添加数据长度
            bodys.AddRange(this.block);
            // 计算数据包校验位
            ushort code = CommonUtils.CheckDigit(bodys.ToArray(), 0, bodys.Count);
            // The checksum covers every byte after it, so it is computed first and then inserted
            // at the front.
            bodys.InsertRange(0, BitConverter.GetBytes(code));
            return bodys.ToArray();
        }
    }

    /// <summary>
    /// AES包读取
    /// </summary>
    public class AESPacketReader : PacketReader
    {
        private readonly string key;
        private readonly int size;
        private byte[] buffer;
        private int offset = 0;
        private AESHeader header;
        private int _ok;
        public override byte[] Buffer => buffer;
        public override int Offset { get => offset; protected set => offset = value; }
        /// <summary>
        /// 创建一个AES读取的包解析器
        /// </summary>
        /// <param name="head"></param>
        /// <param name="connection"></param>
        /// <param name="key">加密的<see cref="key"/>最大32位</param>
        /// <param name="size">加密大小必须大于32</param>
        public AESPacketReader(byte[] head, IConnection connection, string key, int size) : base(head, connection)
        {
            // The key is used as passed; AESPacketCreator hands in the adjusted 32-character form.
            this.key = key;
            this.size = size;
            this.header = HeaderUtils.ToHeader<AESHeader>(this.Header);
            // Both sizes come from the AES header rather than the body-length field of the frame.
            var len = header.SourceSize;
            var partLen = header.PartSize;
            // Both lengths are checked against 10485760 bytes (10 MiB) before anything is
            // allocated, and a larger value throws NetworkPacketLimitException.
            DataSizeInVaild(len);
            DataSizeInVaild(partLen);
            // Because Buffer is overridden to return this array, Length becomes SourceSize, so the
            // base read loop stops once the full plain length has been filled.
            this.buffer = new byte[len];

        }
        private void DataSizeInVaild(int len)
        {
            if (len > 10485760)
            {
                Console.WriteLine($"******************* AESPacketReader srcLen size{len} LIMIT m:{this.MessageId}");
                throw new NetworkPacketLimitException($"PacketReader ERROR ******************* size{len}");
            }
        }

        /// <summary>
        /// 从0开始读取数据，并支持切面读取
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public override async Task<int> ReadAsync(int offset, int length, CancellationToken token)
        {
            return await base.ReadAsync(offset, length, token);
        }

        /// <summary>
        /// 自动读取后续数据并返回是否成功
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public async override Task<bool> WaitReadToEndAsync(CancellationToken token)
        {

            // CompareExchange flips _ok from 0 to 1 once, so the encrypted part is read and
            // decrypted at most once per reader even if this method is called again. An exception
            // from that read propagates to the caller instead of becoming false.
            if (Interlocked.CompareExchange(ref _ok, 1, 0) == 0)
            {
                await ReceiveAESBlock(token);
            }
            // This passes the running Offset, meaning the bytes filled so far, rather than the
            // size of a single chunk as the base loop does.
            RaiseOnReading(Offset);
            //正常填数据
            return await base.WaitReadToEndAsync(token);
        }

        private async Task ReceiveAESBlock(CancellationToken token)
        {
            var partLen = header.PartSize;
            var block = new byte[partLen];
            var n = 0;
            // This loops until exactly PartSize ciphertext bytes have arrived, since a single read
            // may return fewer; a zero-length read is treated as a dropped connection.
            while (n < partLen)
            {
                var len = await Connection.ReadAsync(block, n, partLen - n);
                if (len > 0)
                {
                    n += len;
                }
                else
                {
                    throw new NetworkConnectException($"ReadAsync err :OFFSET:{Offset} Length:{Length}");
                }
            }
            // The plain bytes go to the start of buffer, and offset advances by their count so the
            // base loop resumes at the plain tail. With size 64 and a 100-byte body, 64 decrypted
            // bytes set offset to 64 and the base loop reads the remaining 36.
            block = EncryptionUtils.DecryptionAES_ECB(block, 0, block.Length, key);
            if (block.Length > 0)
            {
                Array.Copy(block, 0, this.buffer, 0, block.Length);
                offset += block.Length;
            }

        }
    }
}
