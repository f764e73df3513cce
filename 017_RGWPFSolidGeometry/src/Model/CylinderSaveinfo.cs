/*
 * Holds a cylinder's saved view state: the common ISaveInfo fields plus Annulus and Animations
 * brush maps keyed by int, and makes copies whose Id is blank.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Model
{
    public class CylinderSaveInfo : ISaveInfo
    {
        //圆角
        public Dictionary<int, Brush> Annulus { get; set; } = [];
        //动画
        public Dictionary<int, Brush> Animations { get; set; } = [];
        public CylinderSaveInfo()
        {
            Type = Constans.GeometryType.Cylinder;
        }

        public CylinderSaveInfo(ISaveInfo save)
        {
            this.SynchronizationProperties(save, this);
        }

        public override ISaveInfo CloneWithOutID()
        {
            // Builds on the base clone, whose Id is empty. The maps are shared references, so
            // editing one clone's dictionary also changes the source's.
            var info = new CylinderSaveInfo(base.CloneWithOutID())
            {
                Annulus = Annulus,
                Animations = Animations
            };
            return info;
        }
    }
}
