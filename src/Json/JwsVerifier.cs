/*
 * Checks a header.payload.signature token. The header's thumbprint selects a certificate through
 * the resolver, and that certificate's public key verifies a SHA-512 RSA signature over the
 * decoded payload. The payload bytes are returned only when the check succeeds.
 */
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Pulse.Client.Json
{
    public class JwsVerifier
    {
        private ICertResolver _resolver;
        
        public JwsVerifier(ICertResolver resolver)
        {
            _resolver = resolver;
        }

        public byte[] Verify(string jwsData, out X509Certificate2 certificate)
        {
            // Input with fewer than three dot-separated parts makes the index reads below throw.
            var data = jwsData.Split('.');
            var header = JsonConvert.DeserializeObject<JwsHeader>(Encoding.UTF8.GetString(Convert.FromBase64String(data[0])));
            certificate = _resolver.FindCert(Convert.FromBase64String(header.X5t));
            var store = new Pkcs12Store();
            // A one-entry PKCS#12 store wraps the converted certificate under its hex thumbprint,
            // so the loop below runs exactly once.
            store.SetCertificateEntry(certificate.Thumbprint, new X509CertificateEntry(Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate)));
            foreach (var alias in store.Aliases)
            {
                var cert = store.GetCertificate(alias.ToString());
                var signer = Org.BouncyCastle.Security.SignerUtilities.GetSigner("SHA512withRSA");
                // Passing false initialises the signer for verification with the certificate's
                // public key.
                signer.Init(false, cert.Certificate.GetPublicKey());

                var rawData = Convert.FromBase64String(data[1]);
                var sig = Convert.FromBase64String(data[2]);
                signer.BlockUpdate(rawData, 0, rawData.Length);
                // A failed check throws rather than returning, so callers only ever receive
                // payload bytes from a valid signature.
                if (signer.VerifySignature(sig))
                {
                    return rawData;
                }
                else throw new System.InvalidOperationException("Could not verify. Bad data");
            }

            throw new System.InvalidOperationException("Could not verify.");
        }
    }
}
