/*
 * Shows the Pulse.Client.Json types end to end from the command line: it encrypts the given text
 * as a JWE to the loaded certificate and decrypts it, then signs it as a JWS twice, once from the
 * PKCS#12 bytes and once from the exported XML key. One resolver serves the decoder and both
 * verifications.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Pulse.Client.Json;

namespace Pulse.Client.Example
{
    public class Program
    {
        // Usage: <PKCS#12 file with the password "password"> <text> <password for the key and IV>
        public static void Main(string[] args)
        {
            var pfx = File.ReadAllBytes(args[0]);
            var text = Encoding.UTF8.GetBytes(args[1]);
            // Exportable lets the private key be written out as XML further down with
            // ToXmlString(true).
            var cert = new X509Certificate2(pfx, "password", X509KeyStorageFlags.Exportable);
            // Returns the certificate only when the requested thumbprint equals its hash byte for
            // byte; any other thumbprint yields null.
            var resolver = new DelegateCertResolver(thumbprint => thumbprint.SequenceEqual(cert.GetCertHash()) ? cert : null);

            byte[] key, iv;
            // The salt is the fixed UTF-8 bytes of "Pulse.Client", so only the third argument
            // varies the key and IV.
            new KeyGenerator().Generate(args[2], Encoding.UTF8.GetBytes("Pulse.Client"), out key, out iv);

            var jwe = new JweEncoder(cert).Encode(text, key, iv);
            Console.WriteLine("JWE: " + jwe);
            X509Certificate2 found;
            var decoded = new JweDecoder(resolver).Decode(jwe, out found);
            Console.WriteLine("Decrypted: " + Encoding.UTF8.GetString(decoded) + " (for " + found.Subject + ")");

            SignAndVerify("JWS from the PKCS#12 file", new JwsSigner(pfx).Sign(text), resolver);
            var xml = ((RSACryptoServiceProvider)cert.PrivateKey).ToXmlString(true);
            SignAndVerify("JWS from the XML key", new CspBytesJwsSigner(xml, cert.GetCertHash()).Sign(text), resolver);
        }

        /// <summary>
        /// Prints the compact JWS, then the payload recovered by verification; the certificate
        /// found is not used.
        /// </summary>
        private static void SignAndVerify(string label, string jws, ICertResolver resolver)
        {
            Console.WriteLine(label + ": " + jws);
            X509Certificate2 found;
            Console.WriteLine("Verified: " + Encoding.UTF8.GetString(new JwsVerifier(resolver).Verify(jws, out found)));
        }
    }
}
