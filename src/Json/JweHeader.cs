using Newtonsoft.Json;

namespace Pulse.Client.Json
{
    /// <summary>
    /// This is the first token part. JweDecoder uses only X5t and Iv and never checks Enc or Alg.
    /// </summary>
    public class JweHeader
    {
        // Content Encryption
        // This will always be A256CB
        [JsonProperty("enc")]
        public string Enc;

        // Key management algorithm
        // This will always be RSA1_5
        [JsonProperty("alg")]
        public string Alg;

        // X.509 Certificate Thumbprint
        [JsonProperty("x5t")]
        public string X5t;

        // Initialization vector
        [JsonProperty("iv")]
        public string Iv;
    }
}
