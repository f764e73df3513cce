using Com.Zenvelin.Utils;
using System;
using System.Text;

namespace Com.Zenvelin.OpenFile
{
    /// <summary>
    /// Base of the document viewers: the file shown, its pages (SlideIndex counts from 1) and the
    /// opened, closed and page-changed events.
    /// </summary>
    public abstract class FileOperator : NotifyProperty, IFileOperator
    {
        /// <summary>
        /// Text files come in the Windows code pages too (GBK and the like), which .NET keeps
        /// behind this provider.
        /// </summary>
        static FileOperator()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public event EventHandler FileOpened;

        public event EventHandler FileClosed;

        public event EventHandler PageChange;

        private string filePath = null;
        private string fileMD5 = null;

        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                fileMD5 = null;
                SetPropretyChanged(this, nameof(FilePath));
            }
        }

        /// <summary>
        /// MD5 of the file's content, worked out on first use.
        /// </summary>
        public string FileMD5
        {
            get { return fileMD5 ?? (fileMD5 = FileUtil.GetFileMD5(FilePath)); }
        }

        private int slideIndex = 0;

        public virtual int SlideIndex
        {
            get { return slideIndex; }
            set
            {
                slideIndex = value;
                SetPropretyChanged(this, nameof(SlideIndex));
            }
        }

        private int slideCount = 0;

        public int SlideCount
        {
            get { return slideCount; }
            set
            {
                slideCount = value;
                SetPropretyChanged(this, nameof(SlideCount));
            }
        }

        /// <summary>
        /// The last error, for GetLastError.
        /// </summary>
        public string ErrMsg { get; set; }

        public abstract bool OpenFile(string fileName);

        public abstract bool CloseFile();

        /// <summary>
        /// A view of one page has no next page; paged viewers override this.
        /// </summary>
        public virtual void GoNext()
        {
        }

        /// <summary>
        /// A view of one page has no page before; paged viewers override this.
        /// </summary>
        public virtual void GoPre()
        {
        }

        /// <summary>
        /// A view with no position of its own has nothing to reset.
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Releases the file by closing it.
        /// </summary>
        public virtual void Uinit()
        {
            CloseFile();
        }

        public string GetLastError()
        {
            return ErrMsg;
        }

        /// <summary>
        /// Viewers without page pictures make no thumbnail: null.
        /// </summary>
        public virtual string ThumbImage(int index, string thumbsFolder = null)
        {
            return null;
        }

        protected virtual void OnFileOpened(EventArgs e)
        {
            FileOpened?.Invoke(this, e);
        }

        protected virtual void OnFileClosed(EventArgs e)
        {
            FileClosed?.Invoke(this, e);
        }

        protected virtual void OnPageChange(EventArgs e)
        {
            PageChange?.Invoke(this, e);
        }
    }
}
