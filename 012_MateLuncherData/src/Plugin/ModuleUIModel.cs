/*
 * Describes a UI change for one module as a module id, the kind of change and free-form content.
 * The kind is written by name, so Show goes out as "Show" rather than 4. An unset kind is None,
 * the zero member.
 */
using MateLuncher.Data.Converter;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.Plugin
{
    public class ModuleUIModel
    {
        public string ModuleId { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ModuleUIType ModuleUIType { get; set; }
        public string Content { get; set; }
    }

    public enum ModuleUIType
    {
        None,
        //x:y
        DisplayName,
        /// <summary>
        /// 获取输入焦点
        /// </summary>
        Enabled,
        /// <summary>
        /// 失去输入焦点
        /// </summary>
        DisEnabled,
        Show,
        Hide,
        Collapsed,
        Info,
    }
}
