using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace GlobalSharedDataLib.Net.Encryption
{
    /// <summary>
    /// The project's cipher and compression for the protocol and its files. The mode byte picks
    /// the key: each mode has its own AES-128 key, and an encrypted block is a random 16-byte IV
    /// followed by the CBC ciphertext (PKCS7 padding). Compression is raw deflate. Every call
    /// stands alone, so one instance serves all threads.
    /// </summary>
    public sealed class Chart
    {
        public static readonly Chart Instance = new Chart();

        private const int IvLength = 16;

        private Chart()
        {
        }

        private static byte[] Key(byte mode)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.ASCII.GetBytes("EasyConf Connect chart mode " + mode));
                var key = new byte[16];
                Array.Copy(hash, key, key.Length);
                return key;
            }
        }

        public byte[] EncryptCompress(byte[] data, byte mode)
        {
            return Encrypt(Compress(data), mode);
        }

        public byte[] DeCryptDecrompress(byte[] data, byte mode)
        {
            return Decompress(DeCrypt(data, mode));
        }

        public byte[] Encrypt(byte[] data, byte mode = 0)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key(mode);
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    var result = new byte[IvLength + cipher.Length];
                    Array.Copy(aes.IV, result, IvLength);
                    Array.Copy(cipher, 0, result, IvLength, cipher.Length);
                    return result;
                }
            }
        }

        /// <summary>
        /// Decrypts the first length bytes of data, or all of it when length is -1.
        /// </summary>
        public byte[] DeCrypt(byte[] data, byte mode = 0, int length = -1)
        {
            if (length < 0)
            {
                length = data.Length;
            }
            using (var aes = Aes.Create())
            {
                aes.Key = Key(mode);
                var iv = new byte[IvLength];
                Array.Copy(data, iv, IvLength);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, IvLength, length - IvLength);
                }
            }
        }

        public byte[] Compress(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var deflate = new DeflateStream(output, CompressionMode.Compress))
                {
                    deflate.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public byte[] Decompress(byte[] data)
        {
            using (var input = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
