// Stands in for Microsoft.Office.Interop.PowerPoint.Presentation, Slides, Slide and Shape
// (PowerPoint's automation interface): an open presentation, its slides in order and a shape on
// a slide. The host names the file and adds the slides.
namespace Microsoft.Office.Interop.PowerPoint
{
    using System.Collections.Generic;
    using Microsoft.Office.Core;

    public class Presentation
    {
        public string FullName { get; set; }

        public Slides Slides { get; } = new Slides();

        /// <summary>
        /// Writes the presentation to FullName; the stand-in holds no content to write, so the
        /// file is left as it is.
        /// </summary>
        public void Save()
        {
        }
    }

    public class Slides
    {
        internal readonly List<Slide> Items = new List<Slide>();

        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Appends the slide; its SlideIndex becomes its place, 1 for the first.
        /// </summary>
        public void Add(Slide slide)
        {
            Items.Add(slide);
            slide.SlideIndex = Items.Count;
        }
    }

    public class Slide
    {
        public Application Application { get; set; }

        public int SlideIndex { get; internal set; }
    }

    public class Shape
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;

        /// <summary>
        /// Select and Delete act on PowerPoint's window and document; the stand-in holds neither.
        /// </summary>
        public void Select()
        {
        }

        public void Delete()
        {
        }
    }
}
