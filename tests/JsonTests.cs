/*
 * xUnit tests for the Pulse.Client.Json types, all built on one test.p12 file beside the test
 * assembly, opened with the password "password". Each test makes its own encoder, signer or
 * verifier around the shared certificate and resolver. Together they check that JWE and JWS values
 * round-trip, that the JWE header names the algorithms, thumbprint and IV, that altered JWS data
 * is refused, and that key derivation is repeatable and depends on the salt.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json.Linq;
using Pulse.Client.Json;
using Xunit;

namespace Pulse.Client.Tests
{
    public class JsonTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the file is read and the certificate
        /// loaded again for every test.
        /// </summary>
        private readonly byte[] _pfx = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.p12"));
        private readonly X509Certificate2 _cert;
        private readonly DelegateCertResolver _resolver;

        public JsonTests()
        {
            // Exportable so tests can export the private key as XML and re-export the certificate
            // as PFX under another password.
            _cert = new X509Certificate2(_pfx, "password", X509KeyStorageFlags.Exportable);
            // Matches only the loaded certificate's hash byte for byte and yields null for any
            // other thumbprint.
            _resolver = new DelegateCertResolver(thumbprint => thumbprint.SequenceEqual(_cert.GetCertHash()) ? _cert : null);
        }

        [Fact]
        public void JweRoundTripsThroughTheCertificate()
        {
            byte[] key, iv;
            new KeyGenerator().Generate("secret", Encoding.UTF8.GetBytes("salt1234"), out key, out iv);
            // 1,090 bytes: the decoder reads in blocks of 1,024
            var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Range(0, 300).Select(i => i + ",")));

            var jwe = new JweEncoder(_cert).Encode(data, key, iv);
            X509Certificate2 found;
            var decoded = new JweDecoder(_resolver).Decode(jwe, out found);

            Assert.Equal(data, decoded);
            Assert.Same(_cert, found);
            // The header is the first dot-separated part, read as standard Base64 of UTF-8 JSON;
            // its x5t must be the certificate hash and its iv the derived IV, both in Base64.
            var header = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(jwe.Split('.')[0])));
            Assert.Equal("RSA1_5", (string)header["alg"]);
            Assert.Equal("A256CB", (string)header["enc"]);
            Assert.Equal(Convert.ToBase64String(_cert.GetCertHash()), (string)header["x5t"]);
            Assert.Equal(Convert.ToBase64String(iv), (string)header["iv"]);
        }

        [Fact]
        public void JwsSignedWithThePkcs12FileVerifies()
        {
            var data = Encoding.UTF8.GetBytes("signed with the file");

            X509Certificate2 found;
            var verified = new JwsVerifier(_resolver).Verify(new JwsSigner(_pfx).Sign(data), out found);

            Assert.Equal(data, verified);
            Assert.Same(_cert, found);
            // Re-exports the same certificate and key under the password "other" to exercise the
            // two-argument JwsSigner constructor; the certificate hash is unchanged, so the
            // resolver still finds it.
            var otherPfx = _cert.Export(X509ContentType.Pfx, "other");
            Assert.Equal(data, new JwsVerifier(_resolver).Verify(new JwsSigner(otherPfx, "other").Sign(data), out found));
        }

        [Fact]
        public void JwsSignedWithTheXmlKeyVerifies()
        {
            var data = Encoding.UTF8.GetBytes("signed with the key");
            var xml = ((RSACryptoServiceProvider)_cert.PrivateKey).ToXmlString(true);

            X509Certificate2 found;
            var jws = new CspBytesJwsSigner(xml, _cert.GetCertHash()).Sign(data);
            var verified = new JwsVerifier(_resolver).Verify(jws, out found);

            Assert.Equal(data, verified);
            // Built from RawData alone, so it carries no private key; a resolver returning it for
            // every thumbprint shows that verification needs only the public certificate.
            var publicOnly = new X509Certificate2(_cert.RawData);
            Assert.Equal(data, new JwsVerifier(new DelegateCertResolver(thumbprint => publicOnly)).Verify(jws, out found));
        }

        [Fact]
        public void JwsWithChangedDataIsRefused()
        {
            var parts = new JwsSigner(_pfx).Sign(Encoding.UTF8.GetBytes("original")).Split('.');
            // Replaces only the payload, the second part, and keeps the original header and
            // signature, so the signature no longer covers the data.
            parts[1] = Convert.ToBase64String(Encoding.UTF8.GetBytes("changed"));

            X509Certificate2 found;
            var error = Assert.Throws<InvalidOperationException>(() => new JwsVerifier(_resolver).Verify(string.Join(".", parts), out found));

            Assert.Equal("Could not verify. Bad data", error.Message);
        }

        [Fact]
        public void KeyGeneratorIsRepeatableAndSaltDependent()
        {
            byte[] key, iv, keyAgain, ivAgain, otherKey, otherIv;
            var generator = new KeyGenerator();
            generator.Generate("secret", Encoding.UTF8.GetBytes("salt1234"), out key, out iv);
            generator.Generate("secret", Encoding.UTF8.GetBytes("salt1234"), out keyAgain, out ivAgain);
            generator.Generate("secret", Encoding.UTF8.GetBytes("salt5678"), out otherKey, out otherIv);

            // Both outputs are 16 bytes. The same password and salt repeat them exactly, while a
            // different salt changes the key; the IV for the other salt is not compared.
            Assert.Equal(16, key.Length);
            Assert.Equal(16, iv.Length);
            Assert.Equal(key, keyAgain);
            Assert.Equal(iv, ivAgain);
            Assert.NotEqual(key, otherKey);
        }
    }
}
