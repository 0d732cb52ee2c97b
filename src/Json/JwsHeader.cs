using Newtonsoft.Json;

namespace Pulse.Client.Json
{
    /// <summary>
    /// First part of a CspBytesJwsSigner token, where X5t is the caller's thumbprint.
    /// </summary>
    public class JwsHeader
    {
        // Algorithm
        // This will always be HS256
        [JsonProperty("alg")]
        public string Alg;

        // X.509 Certificate Thumbprint
        [JsonProperty("x5t")]
        public string X5t;
    }
}
