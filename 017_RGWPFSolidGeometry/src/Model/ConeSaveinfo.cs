/*
 * Holds a cone's saved view state: the common ISaveInfo fields plus two brush maps keyed by int,
 * and makes copies whose Id is blank.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Model
{
    public class ConeSaveInfo : ISaveInfo
    {
        //圆角
        public Dictionary<int, Brush> Annulus { get; set; } = [];
        //动画
        public Dictionary<int, Brush> Animations { get; set; } = [];

        public ConeSaveInfo()
        {
            Type = Constans.GeometryType.Cone;
        }

        public ConeSaveInfo(ISaveInfo saveInfo)
        {
            this.SynchronizationProperties(saveInfo, this);
        }

        public override ISaveInfo CloneWithOutID()
        {
            // The base clone has an empty Id, and the two maps are assigned by reference, so the
            // clone and the source share the same dictionaries.
            var info = new ConeSaveInfo(base.CloneWithOutID())
            {
                Annulus = Annulus,
                Animations = Animations
            };
            return info;
        }
    }
}
