using Newtonsoft.Json;
using System;

namespace MateLuncher.Data.Converter
{
    /// <summary>
    /// Writes a CmdDataType as its member name; reads a name or a number, and a cmd that this
    /// side does not know (a newer peer's) as CmdDataType.None instead of failing the envelope.
    /// </summary>
    public class CmdDataTypeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(CmdDataType) || objectType == typeof(CmdDataType?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return objectType == typeof(CmdDataType?) ? (object)null : CmdDataType.None;
            }
            if (reader.TokenType == JsonToken.Integer)
            {
                int value = Convert.ToInt32(reader.Value);
                return Enum.IsDefined(typeof(CmdDataType), value) ? (CmdDataType)value : CmdDataType.None;
            }
            string text = reader.Value?.ToString();
            if (!string.IsNullOrEmpty(text) && !char.IsDigit(text[0]) && Enum.TryParse(text, false, out CmdDataType cmd))
            {
                return cmd;
            }
            return CmdDataType.None;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteValue(((CmdDataType)value).ToString());
        }
    }
}
