using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using TALLADEX.Adapter;

namespace TALLADEX.Adapter
{
    sealed class SimplerAES
    {
        // placeholder: supply the real 256-bit key
        private static readonly byte[] key = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        // placeholder: supply the real 128-bit initialization vector
        private static readonly byte[] vector =
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        public string Encrypt(string unencrypted) {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(unencrypted)));
        }

        public string Decrypt(string encrypted) {
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(encrypted)));
        }

        public byte[] Encrypt(byte[] buffer) {
            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            return Transform(buffer, aes.CreateEncryptor(key, vector));
        }

        public byte[] Decrypt(byte[] buffer) {
            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            return Transform(buffer, aes.CreateDecryptor(key, vector));
        }

        private byte[] Transform(byte[] buffer, ICryptoTransform transform) {
            using (MemoryStream stream = new MemoryStream()) {
                using (CryptoStream cs = new CryptoStream(stream, transform, CryptoStreamMode.Write)) {
                    cs.Write(buffer, 0, buffer.Length);
                }
                return stream.ToArray();
            }
        }
    }
}
