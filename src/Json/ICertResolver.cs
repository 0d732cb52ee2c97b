/*
 * Contract for finding a certificate from thumbprint bytes decoded from a token header.
 */
using System.Security.Cryptography.X509Certificates;

namespace Pulse.Client.Json
{
    public interface ICertResolver
    {
        X509Certificate2 FindCert(byte[] thumbprint);
    }
}
