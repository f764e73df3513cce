/*
 * Wraps a single integer upgrade status, serialized under its own property name.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.Ewit
{
    public class UpgradeStateModel
    {
        public int upgrade_status { get; set; }
    }
}
