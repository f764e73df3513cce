/*
 * Shows a PDF in a maximized Windows Forms window through PdfiumViewer, lets callers page through
 * it, renders single pages as thumbnails and exports every page as a JPEG. OpenFile calls
 * InitPdfViewer, which closes any earlier window and builds a new viewer and form, then loads the
 * document and stores its page count in SlideCount. The form's Load and FormClosed events and the
 * renderer's DisplayRectangleChanged event are passed on as OnFileOpened, OnFileClosed and
 * OnPageChange. The navigation, Reset and ThumbImage methods work on the viewer built by the last
 * OpenFile, while the static ToImages needs no open window.
 */
using PdfiumViewer;
using Com.Zenvelin.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace Com.Zenvelin.OpenFile
{
    public class PdfOper : FileOperator, IDisposable
    {
        /// <summary>
        /// Has the description|pattern form of a Windows Forms file dialog filter.
        /// </summary>
        public const String Support = "PDF文件|*.pdf";
        Form showForm = null;
        PdfViewer pdfViewer = null;

        #region 公共属性
        /// <summary>
        /// Gives IntPtr.Zero when no form exists or it was disposed, so callers never get the
        /// handle of a closed window.
        /// </summary>
        public IntPtr PHwnd
        {
            get
            {
                if (showForm != null && !showForm.IsDisposed)
                {
                    return showForm.Handle;

                }
                return IntPtr.Zero;
            }
        }
        #endregion



        /// <summary>
        /// pdf转图片
        /// </summary>
        /// <param name="pdfFileName"></param>
        /// <param name="outputFolder"></param>
        /// <returns></returns>
        public static IList<string> ToImages(string pdfFileName, string outputFolder)
        {
            // Renders at 96 dpi on both axes.
            return ToImages(pdfFileName, outputFolder, 96f, 96f);
        }
        /// <summary>
        /// pdf转图片
        /// </summary>
        /// <param name="pdfFileName"></param>
        /// <param name="outputFolder"></param>
        /// <returns></returns>
        public static IList<string> ToImages(string pdfFileName, string outputFolder, float dpx, float dpy)
        {
            if (!File.Exists(pdfFileName))
                throw new FileNotFoundException(String.Format("找不到pdf文件：{0}", pdfFileName));
            // The extension test is case-sensitive, so "report.PDF" raises FileFormatException.
            if (Path.GetExtension(pdfFileName) != ".pdf")
                throw new FileFormatException("当前只支持.pdf，不支持其它格式");
            string file = Path.GetFileNameWithoutExtension(pdfFileName);
            // Each call writes into its own new GUID-named subfolder, so repeated exports of the
            // same file never overwrite each other.
            string savePath = Path.Combine(outputFolder, Guid.NewGuid().ToString());
            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            }
            string filename = Path.Combine(savePath, string.Format("{0}-", file));
            try
            {
                using (var document = PdfiumViewer.PdfDocument.Load(pdfFileName))
                {
                    for (int pageIndex = 0; pageIndex < document.PageCount; pageIndex++)
                    {
                        // Page indices start at 0 and are padded to eight digits, so "a.pdf" page
                        // 3 becomes "a-00000003.jpg" and names sort in page order.
                        var pdfImage = String.Format("{0}{1:d8}.jpg", filename, pageIndex);
                        using (var image = document.Render(pageIndex, dpx, dpy, true))
                        {
                            image.Save(pdfImage);
                        }
                    }
                }

            }
            catch
            {
                throw;
            }
            // Returns every file in the new folder, in the order the file system lists them.
            return Directory.GetFiles(savePath);
        }

        public void Dispose()
        {

        }
        /// <summary>
        /// 下一页
        /// </summary>
        public override void GoNext()
        {
            // pdfViewer is null until OpenFile has run, so this needs a successful open first.
            pdfViewer.Renderer.Page++;
        }
        /// <summary>
        /// 上一页
        /// </summary>
        public override void GoPre()
        {
            pdfViewer.Renderer.Page--;
        }
        /// <summary>
        /// 重置
        /// </summary>
        public override void Reset()
        {
            // Skips the work when no file was ever opened.
            if (pdfViewer != null)
            {
                // The window is closed first, so it never paints the released document.
                CloseFile();
                pdfViewer.Document.Dispose();
            }
        }
        /// <summary>
        /// 打开pdf
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public override bool OpenFile(String fileName)
        {
            // A missing file returns false and leaves any current window as it is.
            if (!File.Exists(fileName))
            {
                return false;
            }
            // The old window is closed before the load, so a failed load leaves no window showing.
            InitPdfViewer();
            try
            {
                pdfViewer.Document = PdfDocument.Load(fileName);
                // SlideCount is set before the empty check, so an empty document leaves it at 0.
                SlideCount = pdfViewer.Document.PageCount;
                if (SlideCount < 1)
                {
                    ErrMsg = "文档为空";
                    return false;
                }
                this.FilePath = fileName;
                showForm.WindowState = FormWindowState.Maximized;
                // Showing the form raises its Load event, which reports the file as opened.
                showForm.Show();
                return true;
            }
            catch (PdfException e)
            {
                // Only PdfException becomes a false result with ErrMsg set; any other exception
                // reaches the caller.
                ErrMsg = e.Error.ToString() ?? "";
                return false;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 关闭文件
        /// </summary>
        /// <returns></returns>
        public override bool CloseFile()
        {
            if (showForm != null && !showForm.IsDisposed)
            {
                showForm.Close();
                // Clearing the field makes later CloseFile calls do nothing; the close itself
                // raises FormClosed and so OnFileClosed.
                showForm = null;
            }
            return true;
        }
        /// <summary>
        /// 获取指定页的缩略图,并返回缩略图的位置
        /// </summary>
        /// <param name="index"></param>
        /// <param name="thumbFolder"></param>
        /// <returns></returns>
        public override string ThumbImage(int index, string thumbFolder = null)
        {
            try
            {
                // This exception is caught below, so the caller gets null and a log entry.
                if (index < 0 || index >= SlideCount)
                {
                    throw new ArgumentException("Index is OutRanduage！");
                }
                string _thumbDir = System.IO.Path.Combine(thumbFolder ?? Com.Zenvelin.Constant.Constants.ThumbsFolder, FileMD5);
                FileUtil.CreateDirectory(_thumbDir);
                // For index 2 the path is <folder>/<FileMD5>/<FileMD5>_2.jpg, and the default
                // folder is used when thumbFolder is null.
                string thumbImage = System.IO.Path.Combine(_thumbDir, FileMD5 + "_" + index.ToString() + ".jpg");
                var imageSize = pdfViewer.Document.PageSizes[index];
                // The page size is cast to int and used as the pixel width and height.
                pdfViewer.Document.Render(index, (int)imageSize.Width, (int)imageSize.Height, 96, 96, PdfRenderFlags.ForPrinting).Save(thumbImage);
                return thumbImage;
            }
            catch (Exception e)
            {
                Log.Error("ThumbImage", e);
            }
            return null;
        }

        /// <summary>
        /// PdfViewer 初始化
        /// </summary>
        private void InitPdfViewer()
        {
            CloseFile();
            pdfViewer = new PdfViewer();
            // Subscribed before any document loads, so SlideIndex follows the page from the first
            // display.
            this.pdfViewer.Renderer.DisplayRectangleChanged += Renderer_DisplayRectangleChanged;
            this.pdfViewer.ZoomMode = PdfViewerZoomMode.FitBest;
            this.pdfViewer.Dock = DockStyle.Fill;

            this.showForm = new Form();
            this.showForm.Controls.Add(this.pdfViewer);

            this.showForm.Load += new EventHandler(showForm_Load);
            this.showForm.FormClosed += new FormClosedEventHandler(showForm_FormClosed);
        }

        #region 事件处理

        private void showForm_Load(object sender, EventArgs e)
        {
            OnFileOpened(e);
        }

        private void showForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            OnFileClosed(e);
        }

        private void Renderer_DisplayRectangleChanged(object sender, EventArgs e)
        {
            // Renderer.Page starts at 0 while SlideIndex starts at 1, so page 0 reports slide 1.
            SlideIndex = pdfViewer.Renderer.Page + 1;
            OnPageChange(e);
        }
        #endregion
    }
}
