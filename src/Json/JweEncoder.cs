/*
 * Encrypts a payload for the holder of a certificate. The caller's AES key and IV encrypt the
 * data, and the AES key is itself RSA-encrypted with the certificate's public key. The result is
 * Base64 header, encrypted key and ciphertext, joined with dots. JweDecoder reverses this by
 * resolving the certificate from the header thumbprint and reading the IV from the header.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using System.Text;
using System.Security.Cryptography;
using Org.BouncyCastle.X509;
using System.Linq;
using System.IO;

namespace Pulse.Client.Json
{
    public class JweEncoder
    {
        private X509Certificate2 _certificate;
        public JweEncoder(X509Certificate2 cert)
        {
            this._certificate = cert;
        }

        public string Encode(byte[] rawData, byte[] key, byte[] iv)
        {
            var encrypter = (RSACryptoServiceProvider)_certificate.PublicKey.Key;
            var aes = new AesCryptoServiceProvider();
            // AES accepts only 16, 24 or 32 byte keys and a 16 byte IV, so other lengths make
            // these setters throw.
            aes.Key = key;
            aes.IV = iv;
            // Passing false selects PKCS#1 v1.5 padding, which matches the RSA1_5 name written to
            // the header.
            var encryptedKey = Convert.ToBase64String(encrypter.Encrypt(aes.Key, false));
            string encryptedPayload = "";
            using (MemoryStream cms = new MemoryStream())
            {
                using (var encryptor = aes.CreateEncryptor())
                using (CryptoStream crypto = new CryptoStream(cms, encryptor, CryptoStreamMode.Write))
                {
                    crypto.Write(rawData, 0, rawData.Length);
                    // Disposing the CryptoStream at the end of this block writes the final padded
                    // block, so cms is read only after the inner using closes.
                    crypto.Flush();
                }

                encryptedPayload = Convert.ToBase64String(cms.ToArray());
            }

            var header = new JweHeader()
            {
                Alg = "RSA1_5",
                Enc = "A256CB",
                Iv = Convert.ToBase64String(iv),
                X5t = Convert.ToBase64String(_certificate.GetCertHash())
            };

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(header))) + "." + encryptedKey + "." + encryptedPayload;
        }
    }
}
