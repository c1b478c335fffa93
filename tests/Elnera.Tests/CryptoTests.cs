using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Elnera.Tests
{
    public class CryptoTests
    {
        static readonly byte[] Salt = System.Convert.FromBase64String("1qaz2wsx3edc4rfv");

        /// <summary>
        /// The constructor's defaults of 1000 SHA-1 iterations match the server's explicit ones,
        /// and the key is drawn before the IV, as there; default Aes means CBC with PKCS7 padding.
        /// </summary>
        static byte[] Encrypt(byte[] plain, string key)
        {
            using var kdf = new Rfc2898DeriveBytes(key, Salt);
            using var aes = Aes.Create();
            aes.Key = kdf.GetBytes(32);
            aes.IV = kdf.GetBytes(16);
            return aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
        }

        [Fact]
        public void DecryptsWithTheVendorKeyAndAnswersNullForAnotherKey()
        {
            var plain = Encoding.UTF8.GetBytes("PK a small book");
            var data = Encrypt(plain, "VendorKeyOne");

            Assert.Equal(plain, Crypto.DecryptFile(data, "VendorKeyOne", Salt));
            Assert.Null(Crypto.DecryptFile(data, "VendorKeyTwo", Salt));
            Assert.Null(Crypto.DecryptFile(null, "VendorKeyOne", Salt));
        }
    }
}
