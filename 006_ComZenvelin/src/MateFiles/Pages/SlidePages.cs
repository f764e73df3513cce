using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Com.Zenvelin.MateFiles.Pages
{
    /// <summary>
    /// The pages of a whiteboard file, observable so the page list follows every change.
    /// </summary>
    public class SlidePages : ObservableCollection<SlidePage>
    {
        /// <summary>
        /// The page size shapes are stored in (1920×1080); pages are scaled from it to the panel.
        /// </summary>
        public static Size BaseFileSize { get; } = new Size(1920, 1080);

        public SlidePages()
        {
        }

        public SlidePages(IEnumerable<SlidePage> pages)
            : base(pages)
        {
        }
    }
}
