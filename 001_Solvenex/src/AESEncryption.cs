/*
 * Encrypts and decrypts bytes with Rijndael in its default CBC mode with a 128-bit block, a fixed
 * IV held in _key1, and a key made from the UTF-8 bytes of a string. Before encryption, both
 * AESEncrypt overloads add their own trailer: zero bytes, then one last byte holding how many zero
 * bytes were added, so the data fills whole 16-byte blocks. PKCS7 padding is then applied on top.
 * AESDecrypt strips both layers, so it pairs only with these overloads.
 */
using UnityEngine;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

public class AESEncryption
{
    /// <summary>
    /// Used as the IV by every call; its 16 bytes match the 128-bit block size that the IV must
    /// equal.
    /// </summary>
    private static byte[] _key1 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    /// <summary>
    /// Encodes the text as UTF-8, then follows the same steps as the byte[] overload below.
    /// </summary>
    public static byte[] AESEncrypt(string plainText, string strKey)
    {
        SymmetricAlgorithm myAes = Rijndael.Create();
        // Set the padding
        myAes.Padding = PaddingMode.PKCS7;
        //加密
        byte[] inputByteArray = Encoding.UTF8.GetBytes(plainText);
        // One trailer byte is counted first. Example: 20 input bytes give (20 + 1) % 16 = 5, so
        // fillCount = 11 and the buffer is 20 + 1 + 11 = 32 bytes.
        int fillCountLast = (inputByteArray.Length + 1) % 16;
        int fillCount = 0;
        // When length + 1 is already a multiple of 16, as with 15 bytes, no zero bytes are added
        // and the trailer holds 0. fillCount stays within 0..15, so it fits in one byte.
        if (fillCountLast != 0)
        {
            fillCount = 16 - fillCountLast;
        }
        // New arrays start zeroed, so the fill bytes between the data and the trailer are zero.
        byte[] newByteArray = new byte[inputByteArray.Length + 1 + fillCount];
        System.Buffer.BlockCopy(inputByteArray, 0, newByteArray, 0, inputByteArray.Length);
        newByteArray[newByteArray.Length - 1] = System.Convert.ToByte(fillCount);

        // The key must be 16, 24 or 32 bytes long or the setter throws; multi-byte UTF-8
        // characters make the byte count differ from the string length.
        myAes.Key = Encoding.UTF8.GetBytes(strKey);
        myAes.IV = _key1;
        MemoryStream memoryStream = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream(memoryStream, myAes.CreateEncryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(newByteArray, 0, newByteArray.Length);
        // FlushFinalBlock must run before ToArray so the last block is written. Since the buffer
        // is already whole blocks, PKCS7 adds a full extra block, so 32 bytes in give 48 out.
        cryptoStream.FlushFinalBlock();
        byte[] cipherBytes = memoryStream.ToArray();
        cryptoStream.Close();
        memoryStream.Close();
        return cipherBytes;
    }

    public static byte[] AESEncrypt(byte[] inputByteArray, string strKey)
    {
        SymmetricAlgorithm myAes = Rijndael.Create();
        // Set the padding
        myAes.Padding = PaddingMode.PKCS7;
        //加密
        int fillCountLast = (inputByteArray.Length + 1) % 16;
        int fillCount = 0;
        if (fillCountLast != 0)
        {
            fillCount = 16 - fillCountLast;
        }
        byte[] newByteArray = new byte[inputByteArray.Length + 1 + fillCount];
        System.Buffer.BlockCopy(inputByteArray, 0, newByteArray, 0, inputByteArray.Length);
        newByteArray[newByteArray.Length - 1] = System.Convert.ToByte(fillCount);

        myAes.Key = Encoding.UTF8.GetBytes(strKey);
        myAes.IV = _key1;
        MemoryStream memoryStream = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream(memoryStream, myAes.CreateEncryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(newByteArray, 0, newByteArray.Length);
        cryptoStream.FlushFinalBlock();
        byte[] cipherBytes = memoryStream.ToArray();
        cryptoStream.Close();
        memoryStream.Close();
        return cipherBytes;
    }

    /// <summary>
    /// Uses the same key and IV, lets PKCS7 remove its block, then reads the last remaining byte as
    /// the number of fill bytes to drop.
    /// </summary>
    public static byte[] AESDecrypt(byte[] cipherText, string strKey)
    {
        SymmetricAlgorithm myAes = Rijndael.Create();
        myAes.Key = Encoding.UTF8.GetBytes(strKey);
        myAes.IV = _key1;
        myAes.Padding = PaddingMode.PKCS7;
        //输出
        byte[] plainBytes = new byte[cipherText.Length];
        MemoryStream memoryStream = new MemoryStream(cipherText);
        CryptoStream cryptoStream = new CryptoStream(memoryStream, myAes.CreateDecryptor(), CryptoStreamMode.Read);
        int readCount = cryptoStream.Read(plainBytes, 0, plainBytes.Length);
        byte[] newPlainBytes = new byte[0];
        if (readCount > 0)
        {
            int flagCount = System.Convert.ToInt32(plainBytes[readCount - 1]);
            // Example: 32 decrypted bytes ending in 11 give 32 - 1 - 11 = 20 data bytes.
            int plainLength = readCount - 1 - flagCount;
            // A zero or negative length, from empty original input or an oversized trailer value,
            // leaves the empty array as the result.
            if (plainLength > 0)
            {
                newPlainBytes = new byte[plainLength];
                System.Buffer.BlockCopy(plainBytes, 0, newPlainBytes, 0, newPlainBytes.Length);
            }
        }
        cryptoStream.Close();
        memoryStream.Close();
        return newPlainBytes;
    }



}
