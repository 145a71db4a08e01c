/*
 * Converts text to and from DES ciphertext. Encrypt encodes UTF-8 text with the fixed key and IV
 * and returns Base64, and Decrypt reverses both steps with the same key and IV, so it only accepts
 * output made with that setup.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Solvenex
{
    /// <summary>
    /// DES加密工类
    /// </summary>
    public class EncryptionUtils
    {
        /// <summary>
        /// 密钥
        /// </summary>
        public const string encryptKey = "KEYHERE!";
        /// <summary>
        /// 向量
        /// </summary>
        public const string encryptIV = "IVHERE!!";

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Encrypt(string str) {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            // DES takes only an 8-byte key and IV, so the UTF-8 bytes of both constants must total
            // exactly 8 or creating the encryptor throws.
            byte[] bKey = ASCIIEncoding.UTF8.GetBytes(encryptKey);
            byte[] bIV = ASCIIEncoding.UTF8.GetBytes(encryptIV);
            byte[] inData = System.Text.ASCIIEncoding.UTF8.GetBytes(str);

            MemoryStream ms = new MemoryStream();
            CryptoStream cstream = new CryptoStream(ms,provider.CreateEncryptor(bKey,bIV),CryptoStreamMode.Write);

            cstream.Write(inData, 0, inData.Length);
            // Writes the padded last block. With PKCS7 padding a 5-byte string becomes one 8-byte
            // block (12 Base64 characters), and an 8-byte string becomes 16 bytes (24 characters).
            cstream.FlushFinalBlock();

            string outData = Convert.ToBase64String(ms.ToArray());

            cstream.Close();
            ms.Close();

            return outData;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Decrypt(string str) {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            byte[] bKey = ASCIIEncoding.UTF8.GetBytes(encryptKey);
            byte[] bIV = ASCIIEncoding.UTF8.GetBytes(encryptIV);
            // Throws FormatException if the input is not valid Base64.
            byte[] inData = Convert.FromBase64String(str);

            MemoryStream ms = new MemoryStream();
            CryptoStream cstream = new CryptoStream(ms, provider.CreateDecryptor(bKey, bIV), CryptoStreamMode.Write);

            cstream.Write(inData, 0, inData.Length);
            // A wrong key or damaged ciphertext usually fails the padding check here with a
            // CryptographicException.
            cstream.FlushFinalBlock();

            string outData = Encoding.UTF8.GetString(ms.ToArray());

            cstream.Close();
            ms.Close();

            return outData;
        }
    }
}
