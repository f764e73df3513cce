// Stands in for Microsoft.Office.Interop.PowerPoint.DocumentWindows, DocumentWindow and View
// (PowerPoint's automation interface): the windows a presentation is edited in and the slide each
// shows.
namespace Microsoft.Office.Interop.PowerPoint
{
    using System.Collections;
    using System.Collections.Generic;

    public class DocumentWindows : IEnumerable
    {
        readonly List<DocumentWindow> items = new List<DocumentWindow>();

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The window at index, 1 for the first.
        /// </summary>
        public DocumentWindow this[int index]
        {
            get { return items[index - 1]; }
        }

        internal void Add(DocumentWindow window)
        {
            items.Add(window);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class DocumentWindow
    {
        internal DocumentWindow(Presentation presentation)
        {
            Presentation = presentation;
            View = new View(presentation);
        }

        public Presentation Presentation { get; }

        public View View { get; }

        /// <summary>
        /// The window's handle, as PowerPoint gives it: an int.
        /// </summary>
        public int HWND { get; set; }

        public PpWindowState WindowState { get; set; } = PpWindowState.ppWindowNormal;

        /// <summary>
        /// Puts the window and its presentation in front.
        /// </summary>
        public void Activate()
        {
            Presentation.Application.ActiveWindow = this;
            Presentation.Application.ActivePresentation = Presentation;
        }
    }

    public class View
    {
        readonly Presentation presentation;
        Slide slide;

        internal View(Presentation presentation)
        {
            this.presentation = presentation;
        }

        /// <summary>
        /// The slide the window shows: the first until another is gone to.
        /// </summary>
        public Slide Slide
        {
            get { return slide ?? (presentation.Slides.Count > 0 ? presentation.Slides[1] : null); }
        }

        public void GotoSlide(int Index)
        {
            slide = presentation.Slides[Index];
        }
    }
}
