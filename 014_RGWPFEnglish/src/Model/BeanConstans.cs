/*
 * Maps short exchange codes to display labels. ExchangeIndex gives the same seven codes in a fixed
 * order for walking the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace RG.WPF.English.Model
{
    class BeanConstans
	{
		public BeanConstans()
        {
        }
        public static readonly Dictionary<String, String> Exchange = new Dictionary<String, String>()
        {
            { "3", "第三人称单数" },
            { "s", "复数" },
            { "i", "现在分词" },
            { "p", "过去式" },
            { "d","过去分词" },
            { "r","比较级" },
            { "t"  ,"最高级" }
        };
        public static readonly List<String> ExchangeIndex = new List<String>()
        {
            "3" ,
            "s",
            "i",
            "p",
            "d",
            "r",
            "t"
        };
    }
}
