// Stands in for PdfiumViewer.PdfDocument, PdfRenderFlags, PdfException and PdfError (the
// PdfiumViewer wrapper of Google's PDFium): a PDF file opened for page count, page sizes in
// points and page images. It hands on to the served Docnet.Core, which carries PDFium itself,
// so pages are really rendered (white background, the page scaled to fit the size asked for).
namespace PdfiumViewer
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using Docnet.Core;
    using Docnet.Core.Exceptions;
    using Docnet.Core.Models;

    public class PdfDocument : IDisposable
    {
        private readonly string path;
        private readonly List<SizeF> pageSizes = new List<SizeF>();

        private PdfDocument(string path)
        {
            this.path = path;
            using (var reader = Open(path, 1))
            {
                for (int i = 0; i < reader.GetPageCount(); i++)
                {
                    using (var page = reader.GetPageReader(i))
                    {
                        pageSizes.Add(new SizeF(page.GetPageWidth(), page.GetPageHeight()));
                    }
                }
            }
        }

        /// <summary>
        /// Opens a PDF file; a file PDFium cannot open throws PdfException with its reason.
        /// </summary>
        public static PdfDocument Load(string path)
        {
            return new PdfDocument(path);
        }

        public int PageCount
        {
            get { return pageSizes.Count; }
        }

        /// <summary>
        /// Each page's width and height in points (1/72 inch).
        /// </summary>
        public IList<SizeF> PageSizes
        {
            get { return pageSizes.AsReadOnly(); }
        }

        /// <summary>
        /// Renders a page at the given resolution: its point size times dpi / 72 pixels.
        /// </summary>
        public Image Render(int page, float dpiX, float dpiY, bool forPrinting)
        {
            return Render(page, (int)(pageSizes[page].Width * dpiX / 72), (int)(pageSizes[page].Height * dpiY / 72),
                dpiX, dpiY, forPrinting ? PdfRenderFlags.ForPrinting : PdfRenderFlags.None);
        }

        /// <summary>
        /// Renders a page into a width x height image; with CorrectFromDpi, width and height are
        /// in points and are turned into pixels at dpiX/dpiY.
        /// </summary>
        public Image Render(int page, int width, int height, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            if ((flags & PdfRenderFlags.CorrectFromDpi) != 0)
            {
                width = (int)(width * dpiX / 72);
                height = (int)(height * dpiY / 72);
            }
            var bitmap = new Bitmap(Math.Max(width, 1), Math.Max(height, 1), PixelFormat.Format32bppArgb);
            bitmap.SetResolution(dpiX, dpiY);
            double scale = Math.Min(width / pageSizes[page].Width, height / pageSizes[page].Height);
            var renderFlags = (flags & PdfRenderFlags.ForPrinting) != 0 ? RenderFlags.RenderForPrinting : 0;
            using (var reader = Open(path, scale))
            using (var pageReader = reader.GetPageReader(page))
            using (var pageImage = new Bitmap(pageReader.GetPageWidth(), pageReader.GetPageHeight(), PixelFormat.Format32bppArgb))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                byte[] bgra = pageReader.GetImage(renderFlags);
                BitmapData data = pageImage.LockBits(new Rectangle(0, 0, pageImage.Width, pageImage.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                Marshal.Copy(bgra, 0, data.Scan0, Math.Min(bgra.Length, data.Stride * data.Height));
                pageImage.UnlockBits(data);
                graphics.Clear(Color.White);
                graphics.DrawImage(pageImage, 0, 0, pageImage.Width, pageImage.Height);
            }
            return bitmap;
        }

        public void Dispose()
        {
            pageSizes.Clear();
        }

        private static Docnet.Core.Readers.IDocReader Open(string path, double scale)
        {
            try
            {
                return DocLib.Instance.GetDocReader(path, new PageDimensions(scale));
            }
            catch (DocnetLoadDocumentException e)
            {
                throw new PdfException((PdfError)e.ErrorCode);
            }
        }
    }

    [Flags]
    public enum PdfRenderFlags
    {
        None = 0,
        ForPrinting = 0x800,
        CorrectFromDpi = 0x1000,
    }

    public enum PdfError
    {
        Success = 0,
        Unknown = 1,
        CannotOpenFile = 2,
        InvalidFormat = 3,
        PasswordProtected = 4,
        UnsupportedSecurityScheme = 5,
        PageNotFound = 6,
    }

    public class PdfException : Exception
    {
        public PdfException(PdfError error) : base(error.ToString())
        {
            Error = error;
        }

        public PdfError Error { get; }
    }
}
