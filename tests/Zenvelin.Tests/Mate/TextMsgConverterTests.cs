/*
 * Feeds JSON through TextMsgConverter and checks which TextMsg type comes out. commandType 1 with
 * an action name gives a ShapeMsg, and the same with type batch gives a BatchMsg holding its
 * operations. commandType 3 gives a plain TextMsg.
 */
using System.Linq;
using Com.Zenvelin.Mate.Msgs;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Newtonsoft.Json;
using Xunit;

namespace Zenvelin.Tests.Mate
{
    public class TextMsgConverterTests
    {
        private static TextMsg Read(string json)
        {
            // Passing the converter to DeserializeObject lets it choose the concrete type Json.NET
            // creates.
            return JsonConvert.DeserializeObject<TextMsg>(json, new TextMsgConverter());
        }

        // A page command (PageMsg) is not read here: PageMsg's constructor from a SlidePage loads
        // PresentationCore as Json.NET looks for the default constructor.

        [Fact]
        public void ACommandIsReadAsItsMessageAndAShapeCommandOfTypeBatchAsABatch()
        {
            ShapeMsg shape = Assert.IsType<ShapeMsg>(Read("{\"commandType\":1,\"type\":\"Add\",\"pageId\":\"p2\",\"shapeId\":\"s1\",\"shapeIdx\":4,\"tag\":{\"shapeId\":\"s1\"}}"));
            Assert.Equal(ActionType.Add, shape.ActionType);
            Assert.Equal("s1", shape.ShapeId);
            Assert.Equal(4, shape.ShapeIdx);

            BatchMsg batch = Assert.IsType<BatchMsg>(Read("{\"commandType\":1,\"type\":\"batch\",\"pageId\":\"p2\",\"operations\":[" +
                "{\"commandType\":1,\"type\":\"Delete\",\"pageId\":\"p2\",\"shapeId\":\"s2\"},{\"commandType\":1,\"type\":\"SetIdx\",\"pageId\":\"p2\",\"shapeId\":\"s3\",\"newIdx\":0}]}"));
            // Each nested operation is read as its own shape message, in the order given in the
            // JSON array.
            Assert.Equal(new[] { "s2", "s3" }, batch.Operations.Select(o => o.ShapeId));
            Assert.Equal(ActionType.SetIdx, batch.Operations.Last().ActionType);
            Assert.Equal(0, batch.Operations.Last().NewIdx);

            // GetType is compared exactly, so any subclass of TextMsg would fail this check.
            Assert.Equal(typeof(TextMsg), Read("{\"commandType\":3,\"pageId\":\"p2\"}").GetType());
        }
    }
}
