// Stands in for Microsoft.Office.Interop.PowerPoint.Presentation, Slides, Slide and Shape
// (PowerPoint's automation interface): an open presentation, its slides in order and a shape on
// a slide. The host names the file and adds the slides; the stand-in holds no slide content.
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

        /// <summary>
        /// Closes the presentation; it leaves PowerPoint's open presentations.
        /// </summary>
        public void Close()
        {
            Application?.Presentations.Items.Remove(this);
            if (Application?.ActivePresentation == this)
            {
                Application.ActivePresentation = null;
            }
        }

        public Application Application { get; internal set; }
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

        /// <summary>
        /// The slide at index, 1 for the first.
        /// </summary>
        public Slide this[int index]
        {
            get { return Items[index - 1]; }
        }
    }

    public class Slide
    {
        public Application Application { get; set; }

        public int SlideIndex { get; internal set; }

        /// <summary>
        /// Writes the slide as a picture of scaleWidth by scaleHeight in the filter's format
        /// ("png"); the stand-in holds no slide content to draw, so no file is written.
        /// </summary>
        public void Export(string fileName, string filterName, int scaleWidth, int scaleHeight)
        {
        }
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
