/*
 * Holds a cube's saved view state: the common ISaveInfo fields plus Lines and Pages brush maps
 * keyed by int, and makes copies whose Id is blank.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Model
{
    public class CubeSaveInfo : ISaveInfo
    {
        //拼线
        public Dictionary<int, Brush> Lines { get; set; } = [];
        //拼面
        public Dictionary<int, Brush> Pages { get; set; } = [];
        public CubeSaveInfo()
        {
            Type = Constans.GeometryType.Cube;
        }

        /// <summary>
        /// Copies every property of the given object onto this one, Type included, so the Cube
        /// default set by the other constructor is not applied here.
        /// </summary>
        public CubeSaveInfo(ISaveInfo save)
        {
            this.SynchronizationProperties(save, this);
        }

        public override ISaveInfo CloneWithOutID()
        {
            var info = new CubeSaveInfo(base.CloneWithOutID())
            {
                Lines = Lines,
                Pages = Pages
            };
            return info;
        }
    }
}
