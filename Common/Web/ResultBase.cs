using Newtonsoft.Json;

namespace Com.Zenvelin.Web.Model
{
    /// <summary>
    /// The service's answer: {"success", "code", "message", "lastModifiedTime", "content"}. The
    /// web clients also use it for a transport result: Code is then the HTTP status, or 0 when no
    /// answer came, and Message says why.
    /// </summary>
    public class ResultBase
    {
        public bool Success { get; set; }

        /// <summary>
        /// The service's code (2401: the token is no longer valid, 1601: not scanned yet, ...), or
        /// the HTTP status of a failed request.
        /// </summary>
        public int Code { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The server time of the newest change in a list, sent back to ask only for later changes.
        /// </summary>
        public long? LastModifiedTime { get; set; }

        /// <summary>
        /// True when Code holds a 2xx HTTP status.
        /// </summary>
        [JsonIgnore]
        public bool IsSuccessStatusCode
        {
            get { return Code >= 200 && Code <= 299; }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class ResultBase<T> : ResultBase
    {
        public T Content { get; set; }
    }
}
