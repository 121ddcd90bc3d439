using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using TALLADEX.Adapter;

namespace TALLADEX.Adapter
{
    /// <summary>
    /// Byte output is a random 16-byte vector followed by the AES ciphertext under the install key;
    /// the string forms wrap this in UTF-8 and Base64.
    /// </summary>
    sealed class SimplerAES
    {
        // the 256-bit key that passwords were stored with before each install had its own; now only read
        // placeholder: supply the real 256-bit key
        private static readonly byte[] key = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        // the 128-bit initialization vector that went with that key; now only read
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
            // A new vector each call makes equal inputs encrypt differently; it need not be
            // secret, so it is kept in front.
            byte[] iv = RandomNumberGenerator.GetBytes(vector.Length); // a new vector each time, stored in front
            return [.. iv, .. Transform(buffer, aes.CreateEncryptor(InstallKey(), iv))];
        }

        public byte[] Decrypt(byte[] buffer) {
            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            // A buffer no longer than one vector cannot hold the current layout, so it goes
            // straight to the former key.
            if (buffer.Length > vector.Length) {
                try {
                    return Transform(buffer[vector.Length..], aes.CreateDecryptor(InstallKey(), buffer[..vector.Length]));
                } catch (CryptographicException) {
                    // stored before this install had its own key: read with the former key below
                }
            }
            return Transform(buffer, aes.CreateDecryptor(key, vector));
        }

        // this install's own key, made at first use in the data folder
        private static byte[] InstallKey() {
            string path = Misc.GetFilePath("TALLADEX.key");
            if (!File.Exists(path)) {
                // The key is written to a uniquely named file and then moved, so no process ever
                // reads a half-written key.
                string made = path + "." + Guid.NewGuid().ToString("N");
                File.WriteAllBytes(made, RandomNumberGenerator.GetBytes(key.Length));
                try {
                    // Move fails if the key file already exists, so the first process to finish
                    // wins and every process reads that one key.
                    File.Move(made, path);
                } catch (IOException) {
                    File.Delete(made); // another process made it first
                }
            }
            return File.ReadAllBytes(path);
        }

        private byte[] Transform(byte[] buffer, ICryptoTransform transform) {
            using (MemoryStream stream = new MemoryStream()) {
                // Disposing the CryptoStream writes the final padded block; ToArray still works on
                // the closed MemoryStream.
                using (CryptoStream cs = new CryptoStream(stream, transform, CryptoStreamMode.Write)) {
                    cs.Write(buffer, 0, buffer.Length);
                }
                return stream.ToArray();
            }
        }
    }
}
