/*
 * Builds a three-part dot-joined token from an RSA private key supplied as XML key text. The parts
 * are a Base64 JSON header carrying the given thumbprint, the Base64 payload, and a Base64 SHA-512
 * RSA signature over the raw payload bytes.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Pulse.Client.Json
{
    public class CspBytesJwsSigner
    {
        private string _cspBytes;
        private byte[] _thumbprint;

        public CspBytesJwsSigner(string cspBytes, byte[] thumbprint)
        {
            this._cspBytes = cspBytes;
            this._thumbprint = thumbprint;
        }

        public string Sign(byte[] rawData)
        {
            var privateKeyProvider = new RSACryptoServiceProvider();
            // The key is re-imported on every call, so each signature uses a freshly built
            // provider.
            privateKeyProvider.FromXmlString(_cspBytes);
            var signature = privateKeyProvider.SignData(rawData, "SHA512");

            var header = new JwsHeader()
            {
                Alg = "HS256",
                X5t = Convert.ToBase64String(_thumbprint)
            };

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(header))) + "." + Convert.ToBase64String(rawData) + "." + Convert.ToBase64String(signature);
        }
    }
}
