/*
 * Requests one UClass operation by name, such as opening a PPT, the whiteboard or sync teaching.
 * An unset request means None.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.UClass
{
    public class UClassOperationModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public UClassOperationType UClassOperation { get; set; }
    }
    public enum UClassOperationType
    {
        None,
        OpenPPT,
        OpenWhiteBoard,
        OpenSyncTeach,
    }
}
