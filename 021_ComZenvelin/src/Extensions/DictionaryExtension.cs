using System.Collections.Generic;

namespace Com.Zenvelin.Extensions
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// The value under key, or defaultValue when there is none (also when the dictionary is
        /// null, as a reply without params deserialises to).
        /// </summary>
        public static object GetValue(this Dictionary<string, object> dictionary, string key, object defaultValue)
        {
            return dictionary != null && dictionary.TryGetValue(key, out object value) ? value : defaultValue;
        }
    }
}
