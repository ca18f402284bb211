/*
 * Encrypts text with a pass phrase and reverses it. Encrypt draws a random 16-byte salt, derives a
 * 32-byte AES key from the pass phrase and salt, and writes salt, IV and cipher text into one
 * Base64 string. Decrypt splits that string at the same offsets and derives the same key again, so
 * it needs the same pass phrase and the same SaltSize and Iterations that Encrypt used.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MenuTester
{
    /// <summary>
    /// AES-256 encryption of a text with a key derived from a pass phrase (PBKDF2, random salt and
    /// IV per call); the result is Base64 of salt, IV and cipher text.
    /// </summary>
    public static class StringCipher
    {
        private const int SaltSize = 16;
        /// <summary>
        /// The key depends on this count, so changing it makes every text encrypted before
        /// undecryptable.
        /// </summary>
        private const int Iterations = 10000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            using (var aes = CreateAes(passPhrase, salt))
            {
                // A new random IV for each call, so the same text and phrase give a different
                // result each time.
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(salt, 0, salt.Length);
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    // The CryptoStream must be disposed before ms.ToArray, because disposal writes
                    // the last padded block; with the default CBC mode and PKCS7 padding, "abc"
                    // becomes one 16-byte block, so 16 + 16 + 16 = 48 bytes, or 64 Base64
                    // characters.
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(plainBytes, 0, plainBytes.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            byte[] salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);
            using (var aes = CreateAes(passPhrase, salt))
            {
                // AES blocks are 128 bits, so the IV is 16 bytes and the cipher text starts at
                // byte 32.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;
                int offset = SaltSize + iv.Length;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plainBytes = decryptor.TransformFinalBlock(data, offset, data.Length - offset);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }

        /// <summary>
        /// PBKDF2 through Rfc2898DeriveBytes, which uses HMAC-SHA1 with this constructor; 32 bytes
        /// make an AES-256 key. The caller disposes the returned Aes.
        /// </summary>
        private static Aes CreateAes(string passPhrase, byte[] salt)
        {
            var aes = Aes.Create();
            using (var keyDerivation = new Rfc2898DeriveBytes(passPhrase, salt, Iterations))
            {
                aes.Key = keyDerivation.GetBytes(32);
            }
            return aes;
        }
    }
}
