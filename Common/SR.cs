using System;
using System.Windows;

namespace Com.Zenvelin
{
    /// <summary>
    /// The programs' texts, colours and brushes, looked up by key in the application's
    /// resources (Common's Themes/SR.xaml is merged in on first use). A text not found is its
    /// own key (most keys are the Chinese text); a missing icon glyph is blank.
    /// </summary>
    public static class SR
    {
        private static readonly Uri DictionaryUri = new Uri("pack://application:,,,/Com.Zenvelin.Common;component/Themes/SR.xaml", UriKind.Absolute);
        private static ResourceDictionary dictionary;
        private static string culture;

        public static object GetValue(string key)
        {
            if (key == null)
            {
                return null;
            }
            object value = Application.Current?.TryFindResource(key);
            if (value == null)
            {
                ResourceDictionary own = Dictionary;
                value = own != null && own.Contains(key) ? own[key] : null;
            }
            return value;
        }

        public static string GetString(string key)
        {
            object value = GetValue(key);
            if (value != null)
            {
                return value.ToString();
            }
            return key != null && key.StartsWith("icon_", StringComparison.Ordinal) ? "" : key;
        }

        /// <summary>
        /// Switches the texts to a culture ("zh-CN", ...): its dictionary, when the program ships
        /// one as Themes/SR.{culture}.xaml, is laid over the default one.
        /// </summary>
        public static void SetCurrentCulture(string name)
        {
            culture = name;
            dictionary = null;
        }

        private static ResourceDictionary Dictionary
        {
            get
            {
                if (dictionary == null)
                {
                    try
                    {
                        dictionary = new ResourceDictionary { Source = DictionaryUri };
                        if (!string.IsNullOrEmpty(culture))
                        {
                            try
                            {
                                dictionary.MergedDictionaries.Add(new ResourceDictionary
                                {
                                    Source = new Uri("pack://application:,,,/Com.Zenvelin.Common;component/Themes/SR." + culture + ".xaml", UriKind.Absolute)
                                });
                            }
                            catch (Exception)
                            {
                                // no texts of that culture: the default ones stay
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.LogUtil.Log.Error("SR", ex);
                    }
                }
                return dictionary;
            }
        }
    }
}
