/*
 * Checks DataMsg in both directions. GetJsonText must produce the field names and values the phone
 * expects, and a message serialized with Json.NET must come back unchanged through
 * MqttMsgEventData's string constructor.
 */
using System.Collections.Generic;
using Com.Zenvelin.MateAddin.Interaction.MQTTInteraction.Msgs;
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MQTTInteraction.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Zenvelin.Tests.MateAddin
{
    /// <summary>
    /// The MQTT messages between MateAddin and the phone app.
    /// </summary>
    public class DataMsgTests
    {
        [Fact]
        public void RequestIsWrittenAsThePhoneReadsIt()
        {
            DataMsg msg = new DataMsg { Action = ActionType.takePhoto, AppType = "" };

            JObject json = JObject.Parse(msg.GetJsonText());

            Assert.Equal("takePhoto", (string)json["action"]);
            // AppType was set to an empty string, yet the JSON carries app_pc_ppt.
            Assert.Equal("app_pc_ppt", (string)json["appType"]);
            Assert.Equal((int)MqttType.action, (int)json["commandType"]);
            // The test sets no RequestId, yet one of 32 lowercase hex digits is written.
            Assert.Matches("^[0-9a-f]{32}$", (string)json["requestId"]);
            // isCancel comes out true although the test never sets it.
            Assert.True((bool)json["data"]["isCancel"]);
        }

        [Fact]
        public void PhoneAnswerIsReadBack()
        {
            DataMsg sent = new DataMsg { Action = ActionType.album };
            sent.Data.IsCancel = false;
            sent.Data.PictureUrls = new List<string> { "http://127.0.0.1/a.jpg", "http://127.0.0.1/b.jpg" };

            DataMsg read = new MqttMsgEventData<DataMsg>(JsonConvert.SerializeObject(sent)).MqttMsg;

            Assert.Equal(ActionType.album, read.Action);
            // The id generated for the sent message survives the round trip unchanged.
            Assert.Equal(sent.RequestId, read.RequestId);
            Assert.False(read.Data.IsCancel);
            Assert.Equal(sent.Data.PictureUrls, read.Data.PictureUrls);
        }
    }
}
