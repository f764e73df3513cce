using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.DataModel
{
    /// <summary>
    /// The answers of the QR sign-in (the OAuth device-code grant): /auth/v1/device/code gives the
    /// device code and the address the QR code shows; /auth/v1/token answers each poll with code
    /// 1601 until the phone has scanned, then with the tokens in Content.
    /// </summary>
    public class Auth2QrCode : ResultBase<AccessToken>
    {
        [JsonProperty("device_code")]
        public string DeviceCode { get; set; }

        /// <summary>
        /// The text of the QR code.
        /// </summary>
        [JsonProperty("verification_uri")]
        public string VerificationUri { get; set; }

        /// <summary>
        /// Seconds the device code is valid.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Seconds to wait between two polls.
        /// </summary>
        [JsonProperty("interval")]
        public int Interval { get; set; }

        /// <summary>
        /// The server's mark of the last poll, sent back with the next one.
        /// </summary>
        [JsonProperty("last")]
        public string Last { get; set; }
    }
}
