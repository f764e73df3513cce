// Stands in for Microsoft.Office.Interop.PowerPoint.Application, its events and PpWindowState
// (PowerPoint's automation interface): the running PowerPoint as the add-in sees it. The host opens
// presentations through Presentations; what happens to them raises the events.
namespace Microsoft.Office.Interop.PowerPoint
{
    public delegate void EApplication_AfterPresentationOpenEventHandler(Presentation Pres);

    public delegate void EApplication_AfterNewPresentationEventHandler(Presentation Pres);

    public delegate void EApplication_PresentationCloseEventHandler(Presentation Pres);

    public delegate void EApplication_SlideShowBeginEventHandler(SlideShowWindow Wn);

    public delegate void EApplication_SlideShowNextSlideEventHandler(SlideShowWindow Wn);

    public delegate void EApplication_SlideShowEndEventHandler(Presentation Pres);

    public enum PpWindowState
    {
        ppWindowNormal = 1,
        ppWindowMinimized = 2,
        ppWindowMaximized = 3
    }

    public class Application
    {
        public Application()
        {
            Presentations = new Presentations(this);
        }

        public Presentations Presentations { get; }

        public Presentation ActivePresentation { get; set; }

        /// <summary>
        /// The document window in front; a window's Activate puts it there.
        /// </summary>
        public DocumentWindow ActiveWindow { get; set; }

        public PpWindowState WindowState { get; set; } = PpWindowState.ppWindowNormal;

        /// <summary>
        /// The title of PowerPoint's window.
        /// </summary>
        public string Caption { get; set; } = "PowerPoint";

        /// <summary>
        /// Ends PowerPoint: its presentations close.
        /// </summary>
        public void Quit()
        {
            foreach (Presentation pres in new System.Collections.Generic.List<Presentation>(System.Linq.Enumerable.Cast<Presentation>(Presentations)))
            {
                pres.Close();
            }
            ActivePresentation = null;
        }

        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;

        public event EApplication_AfterNewPresentationEventHandler AfterNewPresentation;

        public event EApplication_PresentationCloseEventHandler PresentationClose;

        public event EApplication_SlideShowBeginEventHandler SlideShowBegin;

        public event EApplication_SlideShowNextSlideEventHandler SlideShowNextSlide;

        public event EApplication_SlideShowEndEventHandler SlideShowEnd;

        /// <summary>
        /// Brings PowerPoint's window to the front; the stand-in has no window.
        /// </summary>
        public void Activate()
        {
        }

        internal void OnAfterPresentationOpen(Presentation pres) => AfterPresentationOpen?.Invoke(pres);

        internal void OnPresentationClose(Presentation pres) => PresentationClose?.Invoke(pres);

        internal void OnSlideShowBegin(SlideShowWindow wn) => SlideShowBegin?.Invoke(wn);

        internal void OnSlideShowNextSlide(SlideShowWindow wn) => SlideShowNextSlide?.Invoke(wn);

        internal void OnSlideShowEnd(Presentation pres) => SlideShowEnd?.Invoke(pres);
    }
}
