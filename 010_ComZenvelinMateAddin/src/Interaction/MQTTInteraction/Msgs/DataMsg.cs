/*
 * Defines the JSON shape of the action messages sent over MQTT. DataMsg marks itself as an action
 * command and carries a request id, an action, an app type and a ResData payload, which
 * GetJsonText serialises with Newtonsoft.Json. ResData uses opt-in serialisation, so only its
 * attributed private fields are written, and its public wrapper properties add no duplicate keys.
 */
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.MQTTInteraction.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.MateAddin.Interaction.MQTTInteraction.Msgs
{
    public class DataMsg : MqttMsg
    {
        private string requestId = "";
        private ActionType action;
        private string appType = "app_pc_ppt";
        private ResData data = new ResData();

        public DataMsg()
        {
            CommandType = MqttType.action;
        }

        [JsonProperty("requestId")]
        public string RequestId
        {
            get
            {
                // A missing id is generated lazily on the first read and then kept, so every read
                // and every serialisation sees a non-empty 32-character hex id (Guid format N).
                if (string.IsNullOrEmpty(requestId))
                {
                    requestId = Guid.NewGuid().ToString("N");
                }

                return requestId;
            }
            set
            {
                requestId = value;
            }
        }

        /// <summary>
        /// StringEnumConverter writes the action as its enum name, for example isLogin, rather than
        /// as its number.
        /// </summary>
        [JsonProperty("action"), JsonConverter(typeof(StringEnumConverter))]
        public ActionType Action
        {
            get { return action; }
            set { action = value; }
        }

        [JsonProperty("appType")]
        public string AppType
        {
            get
            {
                // A null or empty app type falls back to app_pc_ppt when it is read, and that
                // fallback is stored back into the field.
                if (string.IsNullOrEmpty(appType))
                {
                    appType = "app_pc_ppt";
                }
                return appType;
            }
            set
            {
                appType = value;
            }
        }

        [JsonProperty("data")]
        public ResData Data
        {
            get { return data; }
            set { data = value; }
        }
        public string GetJsonText()
        {
            return JsonConvert.SerializeObject(this);
        }

    }

    
    [JsonObject(MemberSerialization.OptIn)]
    public class ResData
    {
        /// <summary>
        /// isCancel defaults to true, so a new payload reports itself as cancelled until this is
        /// set otherwise.
        /// </summary>
        [JsonProperty("isCancel")]
        private bool isCancel = true;
        [JsonProperty("pictureUrl")]
        private string pictureUrl = "";
        [JsonProperty("isLogin")]
        private bool isLogin = false;

        [JsonProperty("pictureUrls")]
        private List<string> pictureUrls = new List<string>();
        public bool IsCancel { get => isCancel; set => isCancel = value; }
        public string PictureUrl { get => pictureUrl; set => pictureUrl = value; }
        public bool IsLogin { get => isLogin; set => isLogin = value; }
        public List<string> PictureUrls { get => pictureUrls; set => pictureUrls = value; }
        [JsonProperty("fileUrl")]
        private string fileUrl = "";
        [JsonProperty("fileUrls")]
        private List<string> fileUrls = new List<string>();
        public string FileUrl { get => fileUrl; set => fileUrl = value; }
        public List<string> FileUrls { get => fileUrls; set => fileUrls = value; }
    }

}
