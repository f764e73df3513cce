/*
 * Carries a single numeric time value; SimKeepliveModel derives from it and adds a window status.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.Common
{
    /// <summary>
    /// 保活模块
    /// </summary>
    public class KeepliveModel        
    {
        public long time { get; set; }
    }
}
