using Newtonsoft.Json;

namespace Com.Zenvelin.Login.DataModel
{
    /// <summary>
    /// The sign-in tokens: Token authorizes the requests, RefreshToken gets a new pair.
    /// </summary>
    public class AccessToken
    {
        /// <summary>
        /// No sign-in. Callers compare against this very object.
        /// </summary>
        public static readonly AccessToken Empty = new AccessToken();

        [JsonProperty("access_token")]
        public string Token { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// True when there is neither a token nor a refresh token to get one with.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Token) && string.IsNullOrEmpty(RefreshToken);
        }
    }
}
