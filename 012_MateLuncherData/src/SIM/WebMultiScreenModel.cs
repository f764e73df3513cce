/*
 * Holds an integer multi-screen state.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.SIM
{
    public class WebMultiScreenModel
    {
        public int MultiScreenState { get; set; }
        /// <summary>
        /// Format string in which {0} takes the host, while the port and path stay fixed.
        /// </summary>
        public const string multiformaturl = "http://{0}:8089/web-multi-screen/index.html";
    }
}
