/*
 * AES in ECB mode with PKCS7 padding over a slice of a byte array, with the key taken from the
 * UTF-8 bytes of a string. Both methods use the same settings, so bytes encrypted by one are
 * restored by the other when given the same key string.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RemotelyOS7.Core
{
    /// <summary>
    ///     加密工具
    /// </summary>
    public class EncryptionUtils
    {
        /// <summary>
        ///     AES加密,mode为ECB PKCS7
        /// </summary>
        public static byte[] EncryptionAES_ECB(byte[] src, int offset, int len, string secretKey)
        {
            byte[]? encryptedBytes = null;
            using (var aesAlg = Aes.Create())
            {
                // The UTF-8 length of secretKey must be 16, 24 or 32 bytes (AES-128, 192 or 256),
                // otherwise setting Key throws.
                aesAlg.Key = Encoding.UTF8.GetBytes(secretKey);
                aesAlg.Mode = CipherMode.ECB;
                aesAlg.Padding = PaddingMode.PKCS7;

                using (var encryptor = aesAlg.CreateEncryptor())
                {
                    // PKCS7 always adds padding, so the output is len rounded up to the next
                    // multiple of 16: 10 bytes give 16, and 16 bytes give 32.
                    encryptedBytes = encryptor.TransformFinalBlock(src, offset, len);
                }
            }
            return encryptedBytes;
        }
        
        /// <summary>
        ///     解密方法
        /// </summary>
        /// <param name="encryByte">密文字节数组</param>
        /// <param name="secretKey">密钥</param>
        /// <returns>返回解密后的明文</returns>
        public static byte[] DecryptionAES_ECB(byte[] encryByte, int offset, int len, string secretKey)
        {
            #region 以Aes对称加密算法实现
            byte[]? src = null;
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.UTF8.GetBytes(secretKey);
                aesAlg.Mode = CipherMode.ECB;
                aesAlg.Padding = PaddingMode.PKCS7;
                using (var decryptor = aesAlg.CreateDecryptor())
                {
                    // len must be a multiple of 16 and the padding must be valid, otherwise
                    // TransformFinalBlock throws CryptographicException. The padding is stripped,
                    // so the result is shorter than len.
                    src=decryptor.TransformFinalBlock(encryByte,offset,len);
                }
            }
            return src;
            #endregion
        }
    }
}
