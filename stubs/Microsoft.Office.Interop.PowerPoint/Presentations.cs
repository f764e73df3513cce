// Stands in for Microsoft.Office.Interop.PowerPoint.Presentations (PowerPoint's automation
// interface): the presentations open in PowerPoint. Open gives a presentation of the file with
// the slides the host adds, since the stand-in reads no file.
namespace Microsoft.Office.Interop.PowerPoint
{
    using System.Collections.Generic;
    using Microsoft.Office.Core;

    public class Presentations
    {
        internal readonly List<Presentation> Items = new List<Presentation>();
        private readonly Application application;

        internal Presentations(Application application)
        {
            this.application = application;
        }

        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// Opens the file ("path::password::" opens a protected one); with WithWindow true it
        /// comes in front.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            int password = FileName.IndexOf("::");
            Presentation presentation = new Presentation
            {
                FullName = password < 0 ? FileName : FileName.Substring(0, password),
                Application = application,
            };
            Items.Add(presentation);
            if (WithWindow == MsoTriState.msoTrue)
            {
                application.ActivePresentation = presentation;
            }
            return presentation;
        }
    }
}
