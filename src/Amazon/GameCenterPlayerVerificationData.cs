/*
 * Holds a set of player verification fields plus a logins map for Newtonsoft.Json. Every property
 * except TokenDuration is marked required, so each must be present and non-null. TokenDuration is
 * left out of the output when it is zero.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Amazon.CognitoIdentity
{
    public class GameCenterPlayerVerificationData
    {
        [JsonProperty("playerId", Required = Required.Always)]
        public string PlayerId { get; set; }

        [JsonProperty("bundleId", Required = Required.Always)]
        public string BundleId { get; set; }

        [JsonProperty("publicKeyUrl", Required = Required.Always)]
        public string PublicKeyUrl { get; set; }

        [JsonProperty("signature", Required = Required.Always)]
        public string Signature { get; set; }

        [JsonProperty("salt", Required = Required.Always)]
        public string Salt { get; set; }

        [JsonProperty("timestamp", Required = Required.Always)]
        public ulong Timestamp { get; set; }

        [JsonProperty("logins", Required = Required.Always)]
        public Dictionary<string, string> Logins { get; set; }

        [JsonProperty("tokenDuration")]
        public int TokenDuration { get; set; }

        /// <summary>
        /// Newtonsoft.Json finds this method by its ShouldSerialize name. When it returns false,
        /// tokenDuration is not written, so 0 acts as "not set".
        /// </summary>
        public bool ShouldSerializeTokenDuration()
        {
            return TokenDuration != 0;
        }
    }
}
