/*
 * Names a requested main-window state, one of six enum members, and new instances start at None.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.Common
{
    public class ShowMainModel
    {
        /// <summary>
        /// StringEnumConverter writes the member name, so Hide goes out as "Hide" rather than 2,
        /// and renaming a member changes the text on the wire.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MainWindowState WindowState { get; set; } = MainWindowState.None;
    }
    public enum MainWindowState
    {
        None,
        Show,
        Hide,
        Minimized,
        Exit,
        CloseShowDialog,
    }
}
