// Stands in for Microsoft.Office.Interop.PowerPoint.SlideShowSettings, SlideShowWindow and
// SlideShowView (PowerPoint's automation interface): starting a slide show of one presentation,
// the running show and the slide it shows. As in PowerPoint, the show raises the application's
// SlideShowBegin, SlideShowNextSlide on every slide it comes to, and SlideShowEnd.
namespace Microsoft.Office.Interop.PowerPoint
{
    public class SlideShowSettings
    {
        readonly Presentation presentation;

        internal SlideShowSettings(Presentation presentation)
        {
            this.presentation = presentation;
        }

        /// <summary>
        /// Starts the show on the first slide.
        /// </summary>
        public SlideShowWindow Run()
        {
            SlideShowWindow window = new SlideShowWindow(presentation);
            presentation.Application?.OnSlideShowBegin(window);
            window.View.GotoSlide(1);
            return window;
        }
    }

    public class SlideShowWindow
    {
        public SlideShowWindow(Presentation presentation)
        {
            Presentation = presentation;
            View = new SlideShowView(this);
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
        readonly SlideShowWindow window;
        readonly Presentation presentation;

        internal SlideShowView(SlideShowWindow window)
        {
            this.window = window;
            presentation = window.Presentation;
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
            Slide = presentation.Slides[index];
            presentation.Application?.OnSlideShowNextSlide(window);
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
            presentation.Application?.OnSlideShowEnd(presentation);
        }
    }
}
