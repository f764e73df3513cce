/*
 * Holds own and sub IP strings and a flag marking that a setting is in progress.
 */
namespace MateLuncher.Data.UClass
{
    public class UClassIPModel
    {
        public string OwnIP { get; set; }
        public string SubIP { get; set; }
        /// <summary>
        /// 是否正在设置
        /// </summary>
        public bool IsSetting { get; set; }
    }
}
