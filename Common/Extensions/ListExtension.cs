using System.Collections.Generic;

namespace Com.Zenvelin.Extensions
{
    public static class ListExtension
    {
        /// <summary>
        /// Exchanges the items at i and j.
        /// </summary>
        public static void Swap<T>(this List<T> list, int i, int j)
        {
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }
}
