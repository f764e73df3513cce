/*
 * Holds saved editing state: an id, a path, the entry, its mode and the selected tab. ToString
 * gives it as JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RG.WPF.English.Controls;

namespace RG.WPF.English.Model
{
    public class SaveECDictInfo
    {
        public string Id { set; get; }
        public string Path { set; get; }
        public ECDict SaveECDict { set; get; }
        /// <summary>
        /// The mode is written as its enum name, not its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ECDictControl.ECDictMode Mode { set; get; }
        public int TabSelectedIndex { set; get; }
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
