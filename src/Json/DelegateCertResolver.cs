/*
 * Adapts a FindCertDelegate to ICertResolver, so any function from thumbprint bytes to a
 * certificate can serve JweDecoder or JwsVerifier.
 */
using System.Security.Cryptography.X509Certificates;

namespace Pulse.Client.Json
{
    public class DelegateCertResolver : ICertResolver
    {
        public FindCertDelegate Finder { get; private set; }

        public DelegateCertResolver(FindCertDelegate finder)
        {
            Finder = finder;
        }

        public X509Certificate2 FindCert(byte[] thumbprint)
        {
            return Finder(thumbprint);
        }
    }
}
