/*
 * Encrypts and decrypts byte arrays with AES, deriving the key from a passphrase. Both methods run
 * PBKDF2 with SHA-256, 1000 iterations and a constant salt, and draw the key and IV from that
 * derivation. The same passphrase therefore always gives the same key and IV, and DecryptData can
 * only reverse data that EncryptData produced with the same passphrase.
 */
using System.Security.Cryptography;
using System.Text;

namespace ELRIBEX.Components.Scripts
{
    internal static class Encryption
    {

        public static byte[] EncryptData(byte[] data, string encryptionKey)
        {
            using var aesAlg = Aes.Create();
            byte[] keyBytes = Encoding.UTF8.GetBytes(encryptionKey);
            byte[] salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

            var deriveBytes = new Rfc2898DeriveBytes(keyBytes, salt, 1000, HashAlgorithmName.SHA256);

            // The key bytes come first and the IV bytes after them, from the same derivation
            // stream; DecryptData must read them in the same order, or its key and IV will not
            // match.
            aesAlg.Key = deriveBytes.GetBytes(aesAlg.KeySize / 8);
            aesAlg.IV = deriveBytes.GetBytes(aesAlg.BlockSize / 8);

            using var msEncrypt = new System.IO.MemoryStream();
            using var csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write);
            csEncrypt.Write(data, 0, data.Length);
            // Writes the final padded block; without this call the last block is missing from the
            // memory stream when it is read.
            csEncrypt.FlushFinalBlock();
            return msEncrypt.ToArray();
        }

        public static byte[] DecryptData(byte[] data, string encryptionKey)
        {
            using var aesAlg = Aes.Create();
            byte[] keyBytes = Encoding.UTF8.GetBytes(encryptionKey);
            byte[] salt = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");

            var deriveBytes = new Rfc2898DeriveBytes(keyBytes, salt, 1000, HashAlgorithmName.SHA256);

            aesAlg.Key = deriveBytes.GetBytes(aesAlg.KeySize / 8);
            aesAlg.IV = deriveBytes.GetBytes(aesAlg.BlockSize / 8);

            using var msDecrypt = new System.IO.MemoryStream();
            // Ciphertext is pushed through a write-mode decryptor; the FlushFinalBlock below
            // removes the padding, and it throws CryptographicException when the key is wrong or
            // the data is damaged.
            using var csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(), CryptoStreamMode.Write);
            csDecrypt.Write(data, 0, data.Length);
            csDecrypt.FlushFinalBlock();
            return msDecrypt.ToArray();
        }
    }
}
