/*
 * Extends the keep-alive time value with an integer window status field.
 */
using MateLuncher.Data.Common;
using Newtonsoft.Json;

namespace MateLuncher.Data.SIM
{
    public class SimKeepliveModel : KeepliveModel
    {
        public int wnd_status { get; set; }
    }
}
