/*
 * Makes random letter-and-digit strings and stores an AES-encrypted token in authtoken.dat beside
 * the executable. GetUniqueKey takes its randomness from the cryptographic generator.
 * Encryptandstore encrypts under the caller's key with a fresh IV and writes the key, the IV and
 * the cipher text in that fixed order, which a reader must follow. Encryptandstore does not throw:
 * it returns "Success" or the exception's message.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace KMPUtility
{
    public static class SecurityUtil
    {
        private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public static string TokenFilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "authtoken.dat"); }
        }

        /// <summary>
        /// A length of 0 gives "", and a negative length throws when the byte array is created.
        /// </summary>
        public static string GetUniqueKey(int length)
        {
            byte[] random = new byte[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }
            StringBuilder key = new StringBuilder(length);
            foreach (byte b in random)
            {
                // Each byte picks one of the 62 characters by remainder: byte 200 gives 200 % 62 =
                // 14, which is 'O'.
                key.Append(Characters[b % Characters.Length]);
            }
            return key.ToString();
        }

        /// <summary>
        /// Encrypts the token with AES under the given key and writes the key, the IV and the
        /// cipher text, one Base64 line each, to authtoken.dat in the program's folder.
        /// </summary>
        public static string Encryptandstore(string token, byte[] key)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    // The key must be 16, 24 or 32 bytes long, or this assignment throws, and the
                    // method returns that message.
                    aes.Key = key;
                    // A new IV on every call makes the same token encrypt differently each time,
                    // so the IV is stored for decryption.
                    aes.GenerateIV();
                    byte[] plain = Encoding.UTF8.GetBytes(token);
                    byte[] cipher;
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    }
                    // WriteAllLines replaces any earlier token file.
                    File.WriteAllLines(TokenFilePath, new[] { Convert.ToBase64String(key), Convert.ToBase64String(aes.IV), Convert.ToBase64String(cipher) });
                }
                return "Success";
            }
            catch (Exception ex)
            {
                Log.LogMessage("Failed to store the token: " + ex.Message, true);
                return ex.Message;
            }
        }
    }
}
