using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using System.Text;
using System.IO;
using System.Linq;

namespace Pulse.Client.Json
{
    public class JweDecoder
    {
        private ICertResolver _certResolver;
        public JweDecoder(ICertResolver certResolver)
        {
            _certResolver = certResolver;
        }

        /// <summary>
        /// Expects header.encryptedKey.ciphertext, each part standard Base64. Fewer than three
        /// parts throws, and parts after the third are ignored.
        /// </summary>
        public byte[] Decode(string jweData, out X509Certificate2 certificate)
        {
            var data = jweData.Split('.');

            var header = data[0];
            var key = data[1];
            var rawData = data[2];

            // Get the header
            var headerData = JsonConvert.DeserializeObject<JweHeader>(Encoding.UTF8.GetString(Convert.FromBase64String(header)));

            // We can now work out what the certificate actually is
            certificate = _certResolver.FindCert(Convert.FromBase64String(headerData.X5t));

            // We can use the private key of the cert
            var privateKeyProvider = (RSACryptoServiceProvider)certificate.PrivateKey;

            // Now we can use that private key to decrypt our actual encoding key
            var encodingKeyBytes = Convert.FromBase64String(key);
            
            var aes = new AesCryptoServiceProvider();
            aes.IV = Convert.FromBase64String(headerData.Iv);
            // Passing false selects PKCS#1 v1.5 padding, as JweEncoder uses, so the certificate
            // must hold a usable RSA private key.
            aes.Key = privateKeyProvider.Decrypt(encodingKeyBytes, false);

            // Lastly, we can actually decrypt the content
            var buffer = new byte[1024];
            using (var ms = new MemoryStream())
            using (var input = new MemoryStream(Convert.FromBase64String(rawData)))
            using (var cs = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
            {
                int bytesRead;
                // Padding is removed on the final read, so a wrong key or IV usually surfaces here
                // as a CryptographicException.
                while ((bytesRead = cs.Read(buffer, 0, buffer.Length)) != 0)
                {
                    ms.Write(buffer, 0, bytesRead);
                }

                return ms.ToArray();
            }
        }
    }
}
