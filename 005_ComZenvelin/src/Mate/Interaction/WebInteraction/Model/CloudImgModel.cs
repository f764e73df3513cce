/*
 * Carries an image's width, height and file id for JSON exchange; opt-out mode serializes every
 * public member, and each attributed property keeps its own name as the JSON key.
 */
using Newtonsoft.Json;

namespace Com.Zenvelin.Mate.Interaction.WebInteraction.Model
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CloudImgModel
    {
        private double width;

        [JsonProperty]
        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        private double height;

        [JsonProperty]
        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        private string fileId;

        [JsonProperty]
        public string FileId
        {
            get { return fileId; }
            set { fileId = value; }
        }


    }


}
