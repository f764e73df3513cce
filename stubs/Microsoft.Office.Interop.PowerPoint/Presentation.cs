// Stands in for Microsoft.Office.Interop.PowerPoint.Presentations, Presentation, Slides, Slide,
// Shapes, Shape, Tags and PageSetup (PowerPoint's automation interface): the open presentations,
// one presentation, its slides in order, the shapes put on a slide and the names and values kept
// on a shape. The host opens a presentation with Presentations.Open and adds its slides.
namespace Microsoft.Office.Interop.PowerPoint
{
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Office.Core;

    public class Presentations : IEnumerable
    {
        readonly Application application;
        readonly List<Presentation> items = new List<Presentation>();

        internal Presentations(Application application)
        {
            this.application = application;
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Opens the file in a window of its own, in front.
        /// </summary>
        public Presentation Open(string FileName)
        {
            Presentation pres = Make(FileName);
            application.OnAfterPresentationOpen(pres);
            return pres;
        }

        /// <summary>
        /// Opens the file ("path::password::" opens a protected one); with WithWindow msoTrue in a
        /// window of its own, in front, else with no window.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            int password = FileName.IndexOf("::");
            string fullName = password < 0 ? FileName : FileName.Substring(0, password);
            if (WithWindow == MsoTriState.msoTrue)
            {
                return Open(fullName);
            }
            Presentation pres = new Presentation(application) { FullName = fullName };
            items.Add(pres);
            application.OnAfterPresentationOpen(pres);
            return pres;
        }

        internal void Remove(Presentation pres)
        {
            items.Remove(pres);
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        Presentation Make(string fullName)
        {
            Presentation pres = new Presentation(application) { FullName = fullName };
            items.Add(pres);
            pres.Windows.Add(new DocumentWindow(pres));
            pres.Windows[1].Activate();
            return pres;
        }
    }

    public class Presentation
    {
        internal Presentation(Application application)
        {
            Application = application;
            Slides = new Slides(this);
            SlideShowSettings = new SlideShowSettings(this);
        }

        public Application Application { get; }

        public string FullName { get; set; }

        public Slides Slides { get; }

        public DocumentWindows Windows { get; } = new DocumentWindows();

        public SlideShowSettings SlideShowSettings { get; }

        public PageSetup PageSetup { get; } = new PageSetup();

        /// <summary>
        /// Writes the presentation to FullName; the stand-in holds no content to write, so the
        /// file is left as it is.
        /// </summary>
        public void Save()
        {
        }

        /// <summary>
        /// PowerPoint tells the add-ins before the presentation goes.
        /// </summary>
        public void Close()
        {
            Application.OnPresentationClose(this);
            Application.Presentations.Remove(this);
            if (Application.ActivePresentation == this)
            {
                Application.ActivePresentation = null;
            }
        }
    }

    public class PageSetup
    {
        public float SlideWidth { get; set; } = 960;

        public float SlideHeight { get; set; } = 540;
    }

    public class Slides
    {
        readonly Presentation presentation;
        internal readonly List<Slide> Items = new List<Slide>();

        internal Slides(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// The slide at index, 1 for the first.
        /// </summary>
        public Slide this[int index]
        {
            get { return Items[index - 1]; }
        }

        /// <summary>
        /// Appends the slide; its SlideIndex becomes its place, 1 for the first.
        /// </summary>
        public void Add(Slide slide)
        {
            Items.Add(slide);
            slide.SlideIndex = Items.Count;
            slide.Application = presentation.Application;
        }
    }

    public class Slide
    {
        public Application Application { get; set; }

        public int SlideIndex { get; internal set; }

        public Shapes Shapes { get; } = new Shapes();

        /// <summary>
        /// Saves a picture of the slide in the graphics format FilterName ("PNG", ...); the
        /// stand-in draws no slide, so no file is written.
        /// </summary>
        public void Export(string FileName, string FilterName, int ScaleWidth = 0, int ScaleHeight = 0)
        {
        }
    }

    public class Shapes
    {
        /// <summary>
        /// A picture from the file at Left, Top, Width × Height points.
        /// </summary>
        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            return new Shape();
        }
    }

    public class Shape
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;

        public Tags Tags { get; } = new Tags();

        /// <summary>
        /// Select and Delete act on PowerPoint's window and document; the stand-in holds neither.
        /// </summary>
        public void Select()
        {
        }

        public void Delete()
        {
        }
    }

    public class Tags
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void Add(string Name, string Value)
        {
            values[Name] = Value;
        }
    }
}
