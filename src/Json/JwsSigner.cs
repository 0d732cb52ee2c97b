/*
 * Signs a payload with a key loaded from a password-protected PKCS#12 blob, using Bouncy Castle's
 * SHA-512 RSA signer. It emits the same header.payload.signature layout as CspBytesJwsSigner. The
 * header thumbprint is the SHA-1 of the certificate's DER encoding, which is the value JwsVerifier
 * passes to its resolver.
 */
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Pulse.Client.Json
{
    public class JwsSigner
    {
        private byte[] _certificate;
        private string _password;
        public JwsSigner(byte[] certificate, string password = "password")
        {
            this._certificate = certificate;
            this._password = password;
        }

        public string Sign(byte[] rawData)
        {
            var store = new Pkcs12Store();
            store.Load(new MemoryStream(_certificate), _password.ToCharArray());
            // Only the first alias is used, because the loop returns during its first pass. The
            // exception below is reached only when the store holds no aliases.
            foreach(var alias in store.Aliases)
            {
                var cert = store.GetCertificate(alias.ToString());
                var asymmetric = store.GetKey(alias.ToString());
                var signer = Org.BouncyCastle.Security.SignerUtilities.GetSigner("SHA512withRSA");

                // Passing true initialises the signer for signing with the private key found under
                // this alias.
                signer.Init(true, asymmetric.Key);
                signer.BlockUpdate(rawData, 0, rawData.Length);
                var signature = signer.GenerateSignature();

                // SHA-1 over the encoded certificate gives 20 bytes, the same bytes
                // X509Certificate2.GetCertHash returns, so this signer and JweEncoder write
                // matching x5t values for one certificate.
                var thumbprintDigest = new Sha1Digest();
                var thumbprintBytes = new byte[thumbprintDigest.GetDigestSize()];
                var encodedCertificate = cert.Certificate.GetEncoded();
                thumbprintDigest.BlockUpdate(encodedCertificate, 0, encodedCertificate.Length);
                thumbprintDigest.DoFinal(thumbprintBytes, 0);

                var header = new JwsHeader()
                {
                    Alg = "HS256",
                    X5t = Convert.ToBase64String(thumbprintBytes)
                };

                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(header))) + "." + Convert.ToBase64String(rawData) + "." + Convert.ToBase64String(signature);
            }

            throw new System.InvalidOperationException("Could not sign.");
        }
    }
}
