/*
 * Pairs a session string with an integer id as plain fields.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.Plugin
{
    public class ForwardError
    {
        public string Session { get; set; }
        public int id { get; set; }
    }
}
