/*
 * Opens a text file, detects its character encoding with UniversalDetector and decodes the whole
 * file into Text. The text is shown in a wrapping TextBlock inside a ScrollViewer, bound one-way
 * to Text. OpenFile closes any previous file, then calls the virtual InitFile and InitTxtRender in
 * that order, so a subclass can replace both reading and rendering. It then hosts txtElement in a
 * new borderless window or in the ContentControl set in Content. The FileStream opened by InitFile
 * stays open until CloseFile, and the window's Loaded and Closed events raise the opened and
 * closed events.
 */
using Mozilla.UniversalCharacterDetection;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Com.Zenvelin.OpenFile
{
    /// <summary>
    /// Txt文档操作
    /// </summary>
    public class TxtOper : FileOperator, IFileOperator, IDisposable
    {
        /// <summary>
        /// 支持的文本类型
        /// </summary>
        public const string Support = @"Txt文档|*.txt;*.log";

        /// <summary>
        /// 显示的窗口
        /// </summary>
        private Window showWindow = null;

        public Window ShowWindow
        {
            get { return showWindow; }
            set { showWindow = value; }
        }

        /// <summary>
        /// 内容控件
        /// </summary>
        private ContentControl content = null;

        public ContentControl Content
        {
            get { return content; }
            set { content = value; }
        }

        /// <summary>
        /// 显示的文本
        /// </summary>
        private string text = null;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                // The change notice is what updates the bound TextBlock.
                SetPropretyChanged(this, nameof(Text));
            }
        }

        /// <summary>
        /// 文本渲染对象
        /// </summary>
        protected FrameworkElement txtElement = null;

        /// <summary>
        /// 读取流
        /// </summary>
        private FileStream readStream = null;

        private Encoding encoding = null;

        public Encoding Encoding
        {
            get { return encoding; }
            internal set
            {
                // Assigning the same Encoding again does nothing.
                if (encoding == value) return;
                encoding = value;
            }
        }

        /// <summary>
        /// Holds one 4 KB chunk at a time for ReadAllFile.
        /// </summary>
        private byte[] readBuffer = null;

        /// <summary>
        /// 通用字符编码
        /// </summary>
        private readonly UniversalDetector universalDetector =
            new UniversalDetector(null);

        /// <summary>
        /// 构造函数
        /// </summary>
        public TxtOper()
        {
        }

        /// <summary>
        /// 关闭文档
        /// </summary>
        /// <returns></returns>
        public override bool CloseFile()
        {
            // The stream stays open from InitFile until here, so the file is held for reading the
            // whole time it is shown.
            if (readStream != null)
            {
                readStream.Close();
                readStream.Dispose();
                readStream = null;
            }
            if (showWindow != null)
            {
                // Clearing Content when it is the own window makes the next OpenFile create a new
                // window.
                if (content == showWindow) content = null;
                showWindow.Close();
                showWindow = null;
            }
            return true;
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public override bool OpenFile(string fileName)
        {
            // The check runs before CloseFile, so a missing path leaves the current file open.
            if (!File.Exists(fileName)) throw new FileNotFoundException($"文件不存在:{fileName}");
            CloseFile();//关闭之前的文件
            // InitFile comes before InitTxtRender because an override of InitTxtRender, as in
            // LargeTxtOper, starts a read from the queue that its InitFile builds.
            InitFile(fileName);
            InitTxtRender();

            if (Content == null)
            {
                // Without a host, the text gets a 500 by 300 window with no border, no resizing
                // and no taskbar entry.
                showWindow =
                    new Window()
                    {
                        ShowInTaskbar = false,
                        Content = txtElement,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        WindowStyle = WindowStyle.None,
                        ResizeMode = ResizeMode.NoResize,
                        Width = 500,
                        Height = 300,
                    };
                showWindow.Closed += ShowWindow_Closed;
                showWindow.Loaded += ShowWindow_Loaded;
                showWindow.SizeChanged += ShowWindow_SizeChanged;
                showWindow.Show();
                Content = showWindow;
            }
            else
            {
                Content.Content = txtElement;
            }
            return true;
        }

        #region IDisposable Support

        private bool disposedValue = false; // 要检测冗余调用

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }

                disposedValue = true;
            }
        }

        // 添加此代码以正确实现可处置模式。
        public void Dispose()
        {
            // 请勿更改此代码。将清理代码放入以上 Dispose(bool disposing) 中。
            Dispose(true);
        }

        #endregion IDisposable Support

        #region 文本操作

        /// <summary>
        /// 文本渲染
        /// </summary>
        internal virtual void InitTxtRender()
        {
            //Text渲染
            var tb = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            tb.SetBinding(
                TextBlock.TextProperty,
                new Binding(nameof(Text))
                {
                    Mode = BindingMode.OneWay,
                    Source = this
                });
            ScrollViewer scrollViewer = new ScrollViewer();
            // The ScrollViewer lets the full decoded text scroll inside the fixed-size host.
            scrollViewer.Content = tb;
            txtElement = scrollViewer;
        }

        /// <summary>
        /// 初始化文本渲染元素
        /// </summary>
        /// <param name="fileName"></param>
        internal virtual void InitFile(string fileName)
        {
            FilePath = fileName;
            // FileMode.Open throws if the file disappeared after the existence check in OpenFile.
            readStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            Encoding = Detect(readStream);
            ReadAllFile();
        }

        /// <summary>
        /// 读取文件全部文本
        /// </summary>
        private void ReadAllFile()
        {
            int bufferLen = 1024 * 4;

            readBuffer = new byte[bufferLen];
            int readLen = 0;
            // Detect has already read from the stream, so rewinding is needed or the first bytes
            // would be missing from Text.
            readStream.Seek(0, SeekOrigin.Begin);
            var sb = new StringBuilder();
            var decoder = Encoding.GetDecoder();
            // Sizing by GetMaxCharCount of the chunk length makes the characters of any one chunk
            // fit.
            var charBuffer = new char[Encoding.GetMaxCharCount(bufferLen)];
            do
            {
                Array.Clear(readBuffer, 0, readBuffer.Length);
                readLen = readStream.Read(readBuffer, 0, bufferLen);
                if (readLen == 0) break;
                // The decoder holds an incomplete multi-byte sequence at a chunk's end and
                // finishes it with the next chunk.
                int charLen = decoder.GetChars(readBuffer, 0, readLen, charBuffer, 0);
                sb.Append(charBuffer, 0, charLen);
            } while (readLen > 0);

            Text = sb.ToString();
        }

        /// <summary>
        /// 识别编码格式
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public Encoding Detect(Stream stream)
        {
            int readLen = 0;

            byte[] buffer = new byte[4096];

            // The lock keeps two callers from mixing data in the shared detector, and Reset clears
            // what the last detection left behind.
            lock (universalDetector)
            {
                universalDetector.Reset();
                // Feeds 4 KB blocks until the detector is done or the stream ends, so only as much
                // as needed is read, and the stream is left where reading stopped.
                while (!universalDetector.IsDone() && (readLen = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    universalDetector.HandleData(buffer, 0, readLen);
                }
                universalDetector.DataEnd();
                if (universalDetector.GetDetectedCharset() != null)
                {
                    // The detected charset name goes to Encoding.GetEncoding; when the detector
                    // reports no name, Encoding.Default is used.
                    return Encoding.GetEncoding(universalDetector.GetDetectedCharset());
                }
                return Encoding.Default;
            }
        }

        #endregion 文本操作

        private void ShowWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OnFileOpened(EventArgs.Empty);
        }

        private void ShowWindow_Closed(object sender, EventArgs e)
        {
            OnFileClosed(EventArgs.Empty);
            // The closed event is raised first, and only then is the stream released.
            CloseFile();
        }

        private void ShowWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
