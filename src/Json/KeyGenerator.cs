using System.Security.Cryptography;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Crypto.Digests;

namespace Pulse.Client.Json
{
    public class KeyGenerator
    {
        // Use this to generate a key and an IV by using the same password
        public void Generate(string password, byte[] salt, out byte[] key, out byte[] iv)
        {
            var passwordBytes = new Rfc2898DeriveBytes(password, salt);
            // The key is derived bytes 1-16 and the IV bytes 17-32, so one password and salt
            // always give the same pair. A salt under 8 bytes throws.
            key = passwordBytes.GetBytes(16);
            iv = passwordBytes.GetBytes(16);
        }
    }
}
