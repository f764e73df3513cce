/*
 * Pairs a type 2 frame's parsed JSON object with the UTF-8 text it came from.
 */
using MateLuncher.Data;

namespace MateLuncher.Communication.Models
{
    public class JsonTypeData
    {
        public ProtocolJsonData<object> JsonData { get; }
        public string Json { get; }
        public JsonTypeData(ProtocolJsonData<object> jsonData, string json)
        {
            JsonData = jsonData;
            Json = json;
        }
    }
}
