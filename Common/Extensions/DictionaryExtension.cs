using System.Collections.Generic;

namespace Com.Zenvelin.Extensions
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// The value under key, or defaultValue when there is none (also when the dictionary is
        /// null, as a message without params deserialises to).
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            TValue value;
            return dictionary != null && key != null && dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
