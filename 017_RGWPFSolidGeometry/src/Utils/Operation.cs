using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Model;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Utils
{
    /// <summary>
    /// An old and a new value of one change; Name is the shape part it was made to (a fill).
    /// </summary>
    public class Recode<T>
    {
        public T Old { get; set; }

        public T New { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// One undo step of a solid: what changed (Type), in which mode, and its values before and
    /// after: the heights (Stretch), the camera's up and look directions (Rotate), one part's
    /// brush (Fill) or whole views (OldInfo/NewInfo: colours of a random fill, the unfold state).
    /// </summary>
    public class Operation
    {
        public OperationType Type { get; set; }

        /// <summary>
        /// The mode the solid was in; set when the step is added.
        /// </summary>
        public GeometryMode Mode { get; set; }

        public ISaveInfo OldInfo { get; set; }

        public ISaveInfo NewInfo { get; set; }

        public Recode<Vector3D[]> Rotate { get; set; }

        public Recode<Vector3D> Stretch { get; set; }

        public Recode<Brush> Fill { get; set; }

        /// <summary>
        /// An unfold or fold that was cut short by undo while it played.
        /// </summary>
        public bool IsUndoFast { get; set; }
    }
}
