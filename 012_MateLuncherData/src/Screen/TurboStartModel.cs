/*
 * Describes a drawing session setup: a size, a start point, a window rectangle and screen
 * dimensions as doubles, an integer stylus type and a color string. Each property maps to a
 * camelCase JSON key. Color defaults to an empty string rather than null, so a null-ignoring
 * serializer still writes it.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.Screen
{
    /// <summary>
    /// set screen touch model
    /// </summary>
    public class TurboStartModel
    {
        [JsonProperty("size")]
        public double Size { get; set; }

        [JsonProperty("startX")]
        public double StartX { get; set; }

        [JsonProperty("startY")]
        public double StartY { get; set; }

        [JsonProperty("windowX")]
        public double WindowX { get; set; }

        [JsonProperty("windowY")]
        public double WindowY { get; set; }

        [JsonProperty("windowW")]
        public double WindowW { get; set; }

        [JsonProperty("windowH")]
        public double WindowH { get; set; }

        [JsonProperty("screenW")]
        public double ScreenW { get; set; }

        [JsonProperty("screenH")]
        public double ScreenH { get; set; }

        [JsonProperty("stylusType")]
        public int StylusType { get; set; }

        //根据屏幕上手指个数可能会有批注的颜色值 以不同颜色代替 #FFFFFF
        [JsonProperty("color")]
        public string Color { get; set; } = string.Empty;
    }
}
