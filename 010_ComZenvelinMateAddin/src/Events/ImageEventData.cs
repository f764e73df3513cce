/*
 * Event payload holding an image path, supplied through the constructor or assigned later through
 * the public property.
 */
using Com.Zenvelin.DataModel;
using EventCore;

namespace Com.Zenvelin.MateAddin.Events
{
    internal class ImageEventData : EventData
    {
        private UserModel userinfo = UserModel.Empty;
        public string ImgPath { get; set; }

        public ImageEventData() { }

        public ImageEventData(string imgPath)
        {
            ImgPath = imgPath;
        }
    }
}
