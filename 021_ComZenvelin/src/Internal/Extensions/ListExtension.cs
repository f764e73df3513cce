/*
 * Copies a range of an IList into a new list of the source's runtime type, created through
 * Activator, so that type needs a public parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Zenvelin.Internal.Extensions
{
    static class ListExtension
    {
        public static IList<T> SubList<T>(this IList<T> src, int index, int count = -1)
        {
            if(count == -1)
            {
                // A count of -1 means "to the end". For example, Count 5 and index 2 give 3 items.
                count = src.Count - index;
            }

            if(index > src.Count || (index+count) > src.Count)
            {
                throw new ArgumentException("初始序号超出列表范围");
            }
            
            Type dstType = src.GetType();

            IList<T> newList = (IList<T>)Activator.CreateInstance(dstType);

            for(int i = 0; i <count; i++)
            {
                newList.Add(src[i + index]);
            }

            return newList;
        }
    }
}
