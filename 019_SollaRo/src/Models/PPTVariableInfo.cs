using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Office.Interop.PowerPoint;

namespace SollaRo.Models
{
    /// <summary>
    /// What the add-in keeps of one open presentation: the key MateAddin knows it by, its window,
    /// its running slide show, the whiteboard over that show and the class tool pictures being
    /// edited.
    /// </summary>
    public class PPTVariableInfo
    {
        public PPTVariableInfo(Presentation presentation)
        {
            PPTPresentation = presentation;
            PPTContainerWindow = new PPTContainerWindow(presentation);
            // the key stays while the presentation is open, even when it is saved under a new name
            PresentationMD5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(presentation.FullName))).ToLower();
        }

        public Presentation PPTPresentation { get; }

        public PPTContainerWindow PPTContainerWindow { get; }

        /// <summary>
        /// The MD5 of the full name the presentation had when the add-in first saw it.
        /// </summary>
        public string PresentationMD5 { get; }

        /// <summary>
        /// The running slide show; null when there is none.
        /// </summary>
        public SlideShowWindow PPTSlideShowWindow { get; set; }

        /// <summary>
        /// MateAddin's whiteboard window over the show.
        /// </summary>
        public int CurrentWhiteboardHandle { get; set; }

        /// <summary>
        /// The class tool pictures hidden while their tool window edits them, by ClassToolKey.
        /// </summary>
        public Dictionary<string, Shape> EditClassToolShapes { get; } = new Dictionary<string, Shape>();

        /// <summary>
        /// When MateAddin last moved the show to another slide.
        /// </summary>
        public DateTime NextDateTime { get; set; }
    }
}
