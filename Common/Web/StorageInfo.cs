using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.Zenvelin.Web.Model
{
    /// <summary>
    /// The user's cloud storage figures from /service-file/userFile/getStorageInfo. No part reads a
    /// field of it: it rides inside UserModel from the sign-in program to the main program, so it
    /// keeps every field the service sent and writes them back unchanged.
    /// </summary>
    public class StorageInfo
    {
        [JsonExtensionData]
        private IDictionary<string, JToken> fields = new Dictionary<string, JToken>();
    }
}
