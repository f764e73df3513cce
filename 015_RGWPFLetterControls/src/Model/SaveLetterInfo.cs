using System.Collections.Generic;
using System.Windows.Media;

namespace RG.WPF.Letter.Model
{
    /// <summary>
    /// A saved letter card: its lines, the snapshot file and the widths to lay it out again.
    /// </summary>
    public class SaveLetterInfo
    {
        public string Id { get; set; }

        /// <summary>
        /// The snapshot PNG.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The text of each line, top to bottom.
        /// </summary>
        public List<string> Letters { get; set; } = new List<string>();

        /// <summary>
        /// Handwriting shown instead of text (path markup in the JSON).
        /// </summary>
        public List<Geometry> Paths { get; set; } = new List<Geometry>();

        /// <summary>
        /// The narrowest a line may get.
        /// </summary>
        public double LastMinWidth { get; set; }

        public double Width { get; set; }
    }
}
