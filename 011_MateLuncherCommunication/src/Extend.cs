using System;
using System.Collections.Generic;

namespace MateLuncher.Communication
{
    /// <summary>
    /// 向配置文件中读取数据
    /// </summary>
    public static class Extend
    {
        /// <summary>
        /// 从当前配置中获取配置值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetValue<T>(this Dictionary<string, string> @this, string key, T defaultValue = default)
        {
            // A present key whose value does not convert to T throws instead of returning
            // defaultValue, and a null key throws from ContainsKey.
            if (@this.ContainsKey(key))
                return (T)Convert.ChangeType(@this[key], typeof(T));
            return defaultValue;
        }
    }
}
