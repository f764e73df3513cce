/*
 * Carries a request to open or close the guide, written by name, along with free-text content. An
 * unset type serializes as "None", the zero member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.UClass
{
    public class UClassLocalSCH
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public UClassLocalSCHType UClassLocalSCHType { get; set; }
        public string Content { get; set; }
    }

    public enum UClassLocalSCHType
    {
        None,
        /// <summary>
        /// 打开初始引导
        /// </summary>
        OpenGuide,
        /// <summary>
        /// 关闭初始引导
        /// </summary>
        CloseGuide,
    }
}
