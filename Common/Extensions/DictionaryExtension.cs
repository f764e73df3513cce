using System.Collections.Generic;

namespace Com.Zenvelin.Extensions
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// The value under key, or def when the key is missing.
        /// </summary>
        public static V GetValue<K, V>(this IDictionary<K, V> dictionary, K key, V def)
        {
            V value;
            return dictionary.TryGetValue(key, out value) ? value : def;
        }
    }
}
