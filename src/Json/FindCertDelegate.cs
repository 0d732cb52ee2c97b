/*
 * Describes a lookup that maps raw thumbprint bytes to a certificate.
 */
using System.Security.Cryptography.X509Certificates;

namespace Pulse.Client.Json
{
    public delegate X509Certificate2 FindCertDelegate(byte[] thumbprint);
}
