using System;
using System.Security.Cryptography;
using System.Text;

namespace Silver.Security
{
    public interface IEncryptor
    {
        string Encrypt(string value);
    }

    public interface IDecryptor
    {
        string Decrypt(string value);
    }

    /// <summary>
    /// Encrypts a text with AES under a key derived from a string; the result is Base64 (IV and cipher text)
    /// </summary>
    public class Encryptor : IEncryptor
    {
        private byte[] key;

        public Encryptor(string key)
        {
            this.key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        }

        public string Encrypt(string value)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] cipherText = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV);
                byte[] result = new byte[aes.IV.Length + cipherText.Length];
                aes.IV.CopyTo(result, 0);
                cipherText.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }
    }

    /// <summary>
    /// Decrypts what an Encryptor with the same key encrypted; another key throws a CryptographicException
    /// or gives another text
    /// </summary>
    public class Decryptor : IDecryptor
    {
        private byte[] key;

        public Decryptor(string key)
        {
            this.key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        }

        public string Decrypt(string value)
        {
            if (value.Length == 0)
            {
                return "";
            }
            byte[] data = Convert.FromBase64String(value);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                return Encoding.UTF8.GetString(aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), new ReadOnlySpan<byte>(data, 0, 16)));
            }
        }
    }
}
