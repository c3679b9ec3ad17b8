/*
 * Turns text into Base64 TripleDES ciphertext and back; both directions build the cipher the same
 * way, so a string opens only under the key and hashing flag it was sealed with.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Mem
{
    static class EncryptLib
    {
        public static string Encrypt(string key, string text, bool useHashing)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(GetCipher(key, useHashing).CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
        }

        public static string Decrypt(string key, string text, bool useHashing)
        {
            byte[] data = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(GetCipher(key, useHashing).CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }

        private static TripleDES GetCipher(string key, bool useHashing)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            // MD5 gives 16 bytes, a key size TripleDES takes; without hashing the UTF-8 key must
            // itself be 16 or 24 bytes, or setting Key throws.
            if (useHashing) keyBytes = MD5.Create().ComputeHash(keyBytes);
            TripleDES des = TripleDES.Create();
            des.Key = keyBytes;
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }
    }
}
