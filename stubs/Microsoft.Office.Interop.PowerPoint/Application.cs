// Stands in for Microsoft.Office.Interop.PowerPoint.Application (PowerPoint's automation
// interface): the running PowerPoint as the add-in sees it. The host sets the presentation in
// front. A presentation opened through Presentations comes in front; Caption is the window's
// title, which the host sets.
namespace Microsoft.Office.Interop.PowerPoint
{
    public class Application
    {
        public Application()
        {
            Presentations = new Presentations(this);
        }

        public Presentation ActivePresentation { get; set; }

        public Presentations Presentations { get; }

        public string Caption { get; set; }

        /// <summary>
        /// Brings PowerPoint's window to the front; the stand-in has no window.
        /// </summary>
        public void Activate()
        {
        }

        /// <summary>
        /// Ends PowerPoint: its presentations close.
        /// </summary>
        public void Quit()
        {
            Presentations.Items.Clear();
            ActivePresentation = null;
        }
    }
}
