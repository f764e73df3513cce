// Stands in for Microsoft.Office.Interop.PowerPoint.DocumentWindows, DocumentWindow and View
// (PowerPoint's automation interface): the windows a presentation is edited in and the slide each
// shows.
namespace Microsoft.Office.Interop.PowerPoint
{
    using System.Collections.Generic;

    public class DocumentWindows
    {
        readonly List<DocumentWindow> items = new List<DocumentWindow>();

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

        internal View(Presentation presentation)
        {
            this.presentation = presentation;
        }

        /// <summary>
        /// The slide the window shows: the first.
        /// </summary>
        public Slide Slide
        {
            get { return presentation.Slides.Count > 0 ? presentation.Slides[1] : null; }
        }
    }
}
