/*
 * Stores a JSON-serializable object as an AES-encrypted file. Save serializes with MiniJSON,
 * writes a freshly generated IV unencrypted at the start of the file, then writes the encrypted
 * UTF-8 JSON. Load reads the IV back from that same position and decrypts the rest. Both derive
 * the key bytes from a passphrase in the same way, so a file only loads with the passphrase it was
 * saved with. DirtiedEventArgs carries a serialization type and a flush flag for change
 * notifications.
 */
using MiniJSON;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZenteNix.Neon
{
    public static class EncryptedFileManager
    {
        public static object Load(string filePath, string encryptionKey)
        {
            // A missing file yields null rather than an exception, so callers must treat null as
            // "nothing saved yet".
            if (!File.Exists(filePath))
            {
                return null;
            }

            string contents;
            using(AesManaged encryption = new AesManaged())
            {
                encryption.Key = GenerateEncryptionKey(encryptionKey, encryption.KeySize / 8);
                encryption.IV = new byte[encryption.BlockSize / 8];
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
                {
                    byte[] iv = new byte[encryption.BlockSize / 8];
                    // Consumes the block-sized IV prefix that Save wrote. This leaves the stream
                    // positioned at the ciphertext, where the CryptoStream starts reading.
                    fileStream.Read(iv, 0, iv.Length);
                    encryption.IV = iv;

                    using (CryptoStream cryptoStream = new CryptoStream(fileStream, encryption.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8))
                        {
                            contents = reader.ReadToEnd();
                        }
                    }
                }
            }

            // Returns MiniJSON's untyped object graph; callers cast it to the shapes they saved.
            return Json.Deserialize(contents);
        }

        public static void Save(object contents, string filePath, string encryptionKey)
        {
            string json = Json.Serialize(contents);
            using(AesManaged encryption = new AesManaged())
            {
                encryption.Key = GenerateEncryptionKey(encryptionKey, encryption.KeySize / 8);
                // Each save gets a new random IV, so saving identical contents twice produces
                // different bytes on disk.
                encryption.GenerateIV();
                using(FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    // The IV must be written before the encrypted data and left unencrypted,
                    // because Load reads it back from exactly this position.
                    fileStream.Write(encryption.IV, 0, encryption.IV.Length);
                    using (CryptoStream cryptoStream = new CryptoStream(fileStream, encryption.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // Disposing the writer flushes it into the CryptoStream, whose disposal
                        // writes the final padded block. That disposal must happen before the file
                        // stream closes, which this nesting order ensures.
                        using (StreamWriter writer = new StreamWriter(cryptoStream, Encoding.UTF8))
                        {
                            writer.Write(json);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the key by seeding System.Random with the passphrase's hash code and
        /// concatenating the 4-byte outputs of Next. For AesManaged's default 256-bit key, length
        /// is 32, so eight Next calls fill it. If length is not a multiple of 4, Math.Min truncates
        /// the last chunk, and i still jumps past length, which ends the loop. The same key comes
        /// back only while GetHashCode and Random give the same output for the same input.
        /// </summary>
        private static byte[] GenerateEncryptionKey(string key, int length)
        {
            byte[] keyBytes = new byte[length];
            Random r = new Random(key.GetHashCode());

            for (int i = 0; i < length; )
            {
                byte[] rBytes = BitConverter.GetBytes(r.Next());
                Array.Copy(rBytes, 0, keyBytes, i, Math.Min(rBytes.Length, length - i));
                i += rBytes.Length;
            }
            
            return keyBytes;
        }
    }

    /// <summary>
    /// Event data naming which serialization type changed. Flush defaults to false and asks for an
    /// immediate write when set.
    /// </summary>
    public class DirtiedEventArgs : System.EventArgs
    {
        public DirtiedEventArgs(SerializationType type, bool flush = false)
        {
            SerializationType = type;
            Flush = flush;
        }

        public SerializationType SerializationType { get; private set; }

        public bool Flush { get; private set; }
    }
}
