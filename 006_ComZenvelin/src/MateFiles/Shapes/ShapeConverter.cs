/*
 * Turns JSON into shape atoms, for reading only. ShapeConverter reads an array of entries into an
 * AtomCollection, and ShapeMsgConverter reads a single entry from a message. Each entry is handled
 * the same way. Its common Atom fields are read first. Then its 'data' object is deserialized into
 * the Shape type chosen from its 'type' string, given the atom's location, size and transform, and
 * attached to the atom. Entries of type 'subject' come from Atom.CreateClassTools instead.
 */
using Com.Zenvelin.MateFiles.Pages;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 图形的Json读写
    /// </summary>
    public class ShapeConverter : JsonConverter
    {
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// CanWrite is false, so Json.NET never calls WriteJson for this converter.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(IAtom).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // An empty path means the reader is at the document root rather than inside a
            // property. In that case nothing is loaded and null is returned.
            if (string.IsNullOrEmpty(reader.Path))
            {
                return null;
            }

            JArray array = JArray.Load(reader);

            AtomCollection atomList = new AtomCollection();

            foreach (JToken token in array)
            {
                Atom atom = token.ToObject<Atom>();

                try
                {
                    JToken type = token["type"];
                    // Entries without a 'type' are dropped entirely rather than added as plain
                    // atoms.
                    if (type == null)
                    {
                        continue;
                    }
                    //是组对象进行特殊处理
                    if (type.ToString() == "subject")
                    {
                        atomList.Add(Atom.CreateClassTools(token));
                        continue;
                    }
                    // If the data does not come back as a Shape, the cast gives null and the next
                    // line throws. The empty catch then drops only that element, and the loop goes
                    // on.
                    Shape shape = token["data"].ToObject(Atom.GetType(token["type"]?.ToString() ?? "")) as Shape;
                    shape.Location = atom.Location;
                    shape.Width = atom.Width;
                    shape.Height = atom.Height;
                    shape.AtomAttr.ShapeTransform = atom.AtomAttr.ShapeTransform;

                    atom.Shape = shape;

                    // 以下处理高亮线不存储线宽4Px的问题
                    if (atom.Shape.LineSize <= 0)
                    {
                        if (atom.Shape.Name == ShapeType.polyLine
                            || atom.Shape.Name == ShapeType.strokePlusLine
                            || atom.Shape.Name == ShapeType.highLightPen)
                        {
                            atom.LineSize = 4;
                        }
                    }
                    // 处理填充颜色进度条圆把颜色设置为红色
                    if (atom.Shape.LineColor == Colors.Transparent)
                    {
                        atom.LineColor = Colors.Red;
                    }

                    atomList.Add(atom);
                }
                catch { }
            }

            return atomList;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 处理通信时转换的Data类型为Atom
    /// </summary>
    public class ShapeMsgConverter : ShapeConverter
    {
        /// <summary>
        /// Reads one object rather than an array and never drops it. If there is no 'type', or any
        /// later step throws, the Atom read from the common fields is returned as it stands,
        /// possibly without a Shape.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            Atom atom = jObject.ToObject<Atom>();
            try
            {
                JToken type = jObject["type"];
                if (type == null)
                {
                    return atom;
                }
                //是组对象进行特殊处理
                if (type.ToString() == "subject")
                {
                    return Atom.CreateClassTools(jObject);
                }
                Shape shape = jObject["data"].ToObject(Atom.GetType(jObject["type"]?.ToString() ?? "")) as Shape;
                shape.Location = atom.Location;
                shape.Width = atom.Width;
                shape.Height = atom.Height;
                shape.AtomAttr.ShapeTransform = atom.AtomAttr.ShapeTransform;
                atom.Shape = shape;
                // 以下处理高亮线不存储线宽4Px的问题
                if (atom.Shape.LineSize <= 0)
                {
                    if (atom.Shape.Name == ShapeType.polyLine
                        || atom.Shape.Name == ShapeType.strokePlusLine
                        || atom.Shape.Name == ShapeType.highLightPen)
                    {
                        atom.LineSize = 4;
                    }
                }
                // 处理填充颜色进度条圆把颜色设置为红色
                if (atom.Shape.LineColor == Colors.Transparent)
                {
                    atom.LineColor = Colors.Red;
                }
            }
            catch (Exception)
            {
                return atom;
            }

            return atom;
        }
    }
}
