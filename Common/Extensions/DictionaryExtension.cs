using System.Collections.Generic;

namespace Com.Zenvelin.Extensions
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// The value under key, or defaultValue when the key is not there.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            TValue value;
            return key != null && dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
