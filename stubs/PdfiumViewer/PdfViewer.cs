// Stands in for PdfiumViewer.PdfViewer, PdfRenderer and PdfViewerZoomMode (the WinForms viewer
// of the PdfiumViewer library): a control that shows one page of its document at a time,
// scaled to fit the control (the FitBest zoom), on a white page. Setting Renderer.Page turns
// the page; each turn and each resize raises DisplayRectangleChanged.
namespace PdfiumViewer
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class PdfViewer : UserControl
    {
        public PdfViewer()
        {
            Renderer = new PdfRenderer { Dock = DockStyle.Fill };
            Controls.Add(Renderer);
        }

        public PdfRenderer Renderer { get; }

        /// <summary>
        /// The document shown, from its first page.
        /// </summary>
        public PdfDocument Document
        {
            get { return Renderer.Document; }
            set { Renderer.Load(value); }
        }

        public PdfViewerZoomMode ZoomMode { get; set; } = PdfViewerZoomMode.FitBest;
    }

    public enum PdfViewerZoomMode
    {
        FitBest,
    }

    public class PdfRenderer : Control
    {
        private int page;
        private Image pageImage;

        public PdfRenderer()
        {
            DoubleBuffered = true;
            BackColor = Color.Gray;
        }

        public event EventHandler DisplayRectangleChanged;

        public PdfDocument Document { get; private set; }

        /// <summary>
        /// The page shown, 0 for the first; values past either end stop at that end.
        /// </summary>
        public int Page
        {
            get { return page; }
            set
            {
                int count = Document == null ? 0 : Document.PageCount;
                value = Math.Max(0, Math.Min(value, count - 1));
                if (value == page)
                {
                    return;
                }
                page = value;
                ShowPage();
            }
        }

        public void Load(PdfDocument document)
        {
            Document = document;
            page = 0;
            ShowPage();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ShowPage();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (pageImage == null && Document != null && Document.PageCount > 0 && ClientSize.Width > 0 && ClientSize.Height > 0)
            {
                SizeF size = Document.PageSizes[page];
                float scale = Math.Min(ClientSize.Width / size.Width, ClientSize.Height / size.Height);
                pageImage = Document.Render(page, (int)(size.Width * scale), (int)(size.Height * scale), 96, 96, PdfRenderFlags.None);
            }
            if (pageImage != null)
            {
                e.Graphics.DrawImage(pageImage, (ClientSize.Width - pageImage.Width) / 2, (ClientSize.Height - pageImage.Height) / 2, pageImage.Width, pageImage.Height);
            }
        }

        private void ShowPage()
        {
            if (pageImage != null)
            {
                pageImage.Dispose();
                pageImage = null;
            }
            Invalidate();
            DisplayRectangleChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
