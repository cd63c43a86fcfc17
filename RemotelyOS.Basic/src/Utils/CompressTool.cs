/*
 * Compresses and decompresses byte arrays with GZip, either whole or a slice given by offset and
 * length. Both directions work through in-memory streams and swallow every exception inside their
 * try blocks, returning null on failure. The whole-array overloads pass offset 0 and the full
 * length, so a null array throws there, before any try block is reached.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace RemotelyOS.Basic.Utils
{
    /// <summary>
    /// GZip压缩工具类。
    /// </summary>
    public class CompressTool
    {
        /// <summary>
        /// 压缩数据。
        /// </summary>
        /// <param name="data">待压缩的数据。</param>
        /// <returns>数据压缩结果。</returns>
        public static byte[] Compress(byte[] data)
        {
            return CompressTool.Compress(data, 0, data.Length);
        }

        /// <summary>
        /// 压缩数据。
        /// </summary>
        /// <param name="data">缓冲区。</param>
        /// <param name="offset">数据偏移量。</param>
        /// <param name="lenght">数据长度。</param>
        /// <returns>数据压缩结果。</returns>
        public static byte[] Compress(byte[] data, int offset, int lenght)
        {
            byte[] compressed = null;
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                // leaveOpen is true, so memoryStream stays readable after gzipStream.Close, which
                // must come first to flush the final block and footer.
                GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, true);
                gzipStream.Write(data, offset, lenght);
                gzipStream.Close();
                // Rewinds and copies all Length bytes as the result; if anything above threw,
                // compressed stays null.
                compressed = new byte[memoryStream.Length];
                memoryStream.Position = 0L;
                memoryStream.Read(compressed, 0, compressed.Length);
                memoryStream.Close();
            }
            catch
            {
            }
            return compressed;
        }

        /// <summary>
        /// 解压缩数据。
        /// </summary>
        /// <param name="data">待解压缩的数据。</param>
        /// <returns>数据解压缩结果。</returns>
        public static byte[] Decompress(byte[] data)
        {
            return CompressTool.Decompress(data, 0, data.Length);
        }

        /// <summary>
        /// 根据流中的指定偏移量和长度来读取流从指定位置向后的数据，并将这段数据进行GZip解压缩。
        /// </summary>
        /// <param name="data">数据流。</param>
        /// <param name="offset">偏移量。</param>
        /// <param name="length">解析长度。</param>
        /// <returns>数据解压缩结果。</returns>
        public static byte[] Decompress(byte[] data, int offset, int length)
        {
            byte[] buffer = null;
            try
            {
                // Wraps the slice without copying it: offset 4 with length 100 reads bytes 4
                // through 103.
                MemoryStream memoryStream = new MemoryStream(data, offset, length);
                GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress, true);
                MemoryStream output = new MemoryStream();
                // Reads in 4096-byte chunks until Read returns 0, appending each chunk to output;
                // the same variable later holds the result.
                buffer = new byte[4096];
                while (true)
                {
                    int count = gzipStream.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                    {
                        break;
                    }
                    output.Write(buffer, 0, count);
                }
                gzipStream.Close();
                memoryStream.Close();
                output.Position = 0L;
                buffer = output.ToArray();
                output.Close();
            }
            catch
            {
                // Any exception discards partial output, so a caller gets either the full result
                // or null.
                buffer = null;
            }
            return buffer;
        }
    }
}
