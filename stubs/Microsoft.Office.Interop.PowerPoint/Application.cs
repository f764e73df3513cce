// Stands in for Microsoft.Office.Interop.PowerPoint.Application (PowerPoint's automation
// interface): the running PowerPoint as the add-in sees it. The host sets the presentation in
// front.
namespace Microsoft.Office.Interop.PowerPoint
{
    public class Application
    {
        public Presentation ActivePresentation { get; set; }

        /// <summary>
        /// Brings PowerPoint's window to the front; the stand-in has no window.
        /// </summary>
        public void Activate()
        {
        }
    }
}
