/*
 * Small static helpers: integer and string IDs from fresh GUIDs, a 16-bit additive checksum over a
 * byte range, and an uppercase hexadecimal MD5 digest of a UTF-8 string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 通用工具函数合集
    /// </summary>
    public class CommonUtils
    {
        /// <summary>
        /// 生成唯一ID
        /// </summary>
        /// <returns></returns>
        public static int GenerateId()
        {
            // The int is the GUID's hash code, so unlike the GUID string it can repeat, and it may
            // be negative or zero.
            return Guid.NewGuid().GetHashCode();
        }
        /// <summary>
        /// 生成唯一Guid
        /// </summary>
        /// <returns></returns>
        public static string GenerateGuidId()
        {
            return Guid.NewGuid().ToString();
        }
        /// <summary>
        /// CRC校验和算法，将buffer中制定位置的字符串进行累加，然后进行位运算，获取两个字节的校验码
        /// </summary>
        /// <param name="buffer">待检查的字符串</param>
        /// <param name="index">检查的起始位置</param>
        /// <param name="count">字节长度</param>
        /// <returns>返回的crc校验码，2个字节</returns>
        public static ushort CheckDigit(byte[] buffer, int index, int count)
        {
            // The sum is kept in a long so adding many bytes cannot overflow before masking. A
            // count of 0 returns 0. An index plus count beyond the buffer throws
            // IndexOutOfRangeException.
            long sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += buffer[index + i];
            }

            // Only the low 16 bits are kept: bytes 0xFF and 0x02 give 0x0101, while a total of
            // 0x10005 returns 5.
            return (ushort)(sum & 0xFFFF);
        }
        /// <summary>
        /// 返回字符串的MD5值，大写
        /// </summary>
        /// <param name="input">输入字符</param>
        /// <returns>md5后的字符串</returns>
        public static string Md5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] buffer = Encoding.UTF8.GetBytes(input);
                byte[] hash = md5.ComputeHash(buffer);

                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    // "X2" writes each byte as two uppercase hex digits, so the 16-byte digest
                    // always becomes 32 characters.
                    sb.Append(b.ToString("X2"));
                }

                return sb.ToString();
            }
        }
    }
}
