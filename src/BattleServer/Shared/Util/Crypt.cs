/*
 * AES in CBC mode with PKCS7 padding. GenerateProvider builds an instance with a key taken from a
 * constant and a freshly generated IV. Encrypt and Decrypt convert between UTF-8 text and Base64
 * ciphertext with that provider. The IV is exposed as Base64 so the receiving side can decrypt.
 * Only instances built by GenerateProvider are usable, because the constructor leaves the provider
 * null.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BattleServer.Shared.Util
{
    public class Crypt
    {
        private const string AesKey = "AES_KEY_PLACEHOLDER_0000";

        private AesCryptoServiceProvider aes;

        public Crypt()
        {
        }

        public static Crypt GenerateProvider()
        {
            var crypt = new Crypt();
            var p = new AesCryptoServiceProvider();
            p.BlockSize = 128;
            p.KeySize = 128;
            p.GenerateIV();
            p.Key = Encoding.UTF8.GetBytes(AesKey);
            p.Mode = CipherMode.CBC;
            p.Padding = PaddingMode.PKCS7;
            crypt.aes = p;
            return crypt;
        }

        public string IV
        {
            get
            {
                return Convert.ToBase64String(aes.IV);
            }
        }

        public string Encrypt(string text)
        {
            var buff = Encoding.UTF8.GetBytes(text);
            using (var encryptor = aes.CreateEncryptor())
            {
                // Each call creates a new transform from the same key and IV, so equal plaintexts
                // give equal ciphertexts.
                var result = encryptor.TransformFinalBlock(buff, 0, buff.Length);
                return Convert.ToBase64String(result);
            }
        }

        public string Decrypt(string text)
        {
            var buff = Convert.FromBase64String(text);
            using (var decryptor = aes.CreateDecryptor())
            {
                var result = decryptor.TransformFinalBlock(buff, 0, buff.Length);
                return Encoding.UTF8.GetString(result);
            }
        }
    }
}
