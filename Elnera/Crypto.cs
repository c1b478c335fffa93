using System;
using System.Security.Cryptography;

namespace Elnera
{
    /// <summary>
    /// Book files are AES-CBC encrypted; key and IV are derived from the vendor key with
    /// Rfc2898DeriveBytes, salted with the given bytes.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// Returns the plain bytes, or null where the data does not decrypt with this key.
        /// </summary>
        public static byte[] DecryptFile(byte[] data, string key, byte[] iv)
        {
            if (data == null || string.IsNullOrEmpty(key))
            {
                return null;
            }
            try
            {
                using (var kdf = new Rfc2898DeriveBytes(key, iv))
                using (var aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = kdf.GetBytes(32);
                    aes.IV = kdf.GetBytes(16);
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        return decryptor.TransformFinalBlock(data, 0, data.Length);
                    }
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
