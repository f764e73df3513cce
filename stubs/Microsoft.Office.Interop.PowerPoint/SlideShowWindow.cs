// Stands in for Microsoft.Office.Interop.PowerPoint.SlideShowWindow and SlideShowView
// (PowerPoint's automation interface): a running slide show of one presentation and the slide it
// shows. The host starts it with new SlideShowWindow(presentation) and View.GotoSlide(1).
namespace Microsoft.Office.Interop.PowerPoint
{
    public class SlideShowWindow
    {
        public SlideShowWindow(Presentation presentation)
        {
            Presentation = presentation;
            View = new SlideShowView(presentation);
        }

        public Presentation Presentation { get; }

        public SlideShowView View { get; }

        /// <summary>
        /// The show window's handle, as PowerPoint gives it: an int.
        /// </summary>
        public int HWND { get; set; }

        /// <summary>
        /// Gives the show window the focus; the stand-in has no window.
        /// </summary>
        public void Activate()
        {
        }
    }

    public class SlideShowView
    {
        readonly Presentation presentation;

        internal SlideShowView(Presentation presentation)
        {
            this.presentation = presentation;
        }

        /// <summary>
        /// The slide shown; null before the show reaches a slide and after Exit.
        /// </summary>
        public Slide Slide { get; private set; }

        /// <summary>
        /// Shows slide index, 1 for the first.
        /// </summary>
        public void GotoSlide(int index)
        {
            Slide = presentation.Slides.Items[index - 1];
        }

        /// <summary>
        /// Moves one slide on; on the last slide the show stays there.
        /// </summary>
        public void Next()
        {
            if (Slide.SlideIndex < presentation.Slides.Count)
            {
                GotoSlide(Slide.SlideIndex + 1);
            }
        }

        /// <summary>
        /// Moves one slide back; on the first slide the show stays there.
        /// </summary>
        public void Previous()
        {
            if (Slide.SlideIndex > 1)
            {
                GotoSlide(Slide.SlideIndex - 1);
            }
        }

        public void Exit()
        {
            Slide = null;
        }
    }
}
