using Mozilla.UniversalCharacterDetection;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Utils;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Com.Zenvelin.OpenFile
{
    /// <summary>
    /// 大文件文件打开操作
    /// </summary>
    public class LargeTxtOper : TxtOper
    {
        /// <summary>
        /// 大文件最小字节数:50K
        /// </summary>
        public const long LargeSize = 50 * 1024;

        /// <summary>
        /// 读取流
        /// </summary>
        private FileStream readStream = null;

        /// <summary>
        /// 字节队列
        /// </summary>
        private BytesQueue bytesQueue = null;

        /// <summary>
        /// Held while the queue is replaced or reads the shared stream, and while it is closed.
        /// </summary>
        private readonly object readLock = new object();

        /// <summary>
        /// 读取位置:seek
        /// </summary>
        private long readSeek = -1;

        /// <summary>
        /// Read position, counted in kilobyte steps like FileLength and ReadMaxByte. Setting it
        /// clamps so a full page still fits, then reloads the page on another thread.
        /// </summary>
        public long ReadSeek
        {
            get { return readSeek; }
            set
            {
                // Example: with a 100 KB file and a 10 KB page, any value above 90 becomes 90.
                if (value + ReadMaxByte > FileLength) value = Math.Max(0, FileLength - ReadMaxByte);
                if (readSeek == value) return;
                readSeek = value;
                // -1 marks a closed file; no read is started for it.
                if (readSeek < 0) return;
                BasicUtil.SetThreads(ReadFile);
            }
        }

        /// <summary>
        /// 读取Seek大小:KB
        /// </summary>
        private int readMaxByte = 10;
        /// <summary>
        /// 读取Seek大小:KB
        /// </summary>
        private int ReadMaxByte
        {
            get { return readMaxByte; }
            set
            {
                // A page is never smaller than 5 KB.
                value = Math.Max(value, 5);
                if (readMaxByte == value)
                {
                    return;
                }
                readMaxByte = value;
                SetPropretyChanged(this, nameof(ReadMaxByte));
                // The queue holds twice the page size, and a size change drops the old queue and
                // reloads from the current position, under the lock that ReadFile takes.
                lock (readLock)
                {
                    bytesQueue = new BytesQueue(ReadMaxByte * 2, readStream,Encoding);
                    bytesQueue.ReadBytes(ReadSeek, ReadMaxByte);
                    Text = bytesQueue.CopyToString();
                }
            }
        }

        public long FileLength
        {
            get { return fileLength; }
            set
            {
                fileLength = value;
                SetPropretyChanged(this, nameof(FileLength));
            }
        }

        /// <summary>
        /// 文件流长度
        /// </summary>
        private long fileLength = 0;

        /// <summary>
        /// 通用字符编码
        /// </summary>
        private readonly UniversalDetector universalDetector =
            new UniversalDetector(null);

        /// <summary>
        /// All setup happens in InitFile and InitTxtRender, called from OpenFile.
        /// </summary>
        public LargeTxtOper()
        {
        }

        /// <summary>
        /// 关闭文件,并郑重退出文件操作
        /// </summary>
        /// <returns></returns>
        public override bool CloseFile()
        {
            // Taken so a page read on a worker thread never meets the stream half closed.
            lock (readLock)
            {
                if (readStream != null)
                {
                    readStream.Close();
                    readStream.Dispose();
                    readStream = null;
                }
            }
            if (ShowWindow != null)
            {
                if (Content == ShowWindow) Content = null;
                ShowWindow.Close();
                ShowWindow = null;
            }
            // Writes the field directly so no background read starts on a closed stream.
            readSeek = -1;
            return true;
        }

        /// <summary>
        /// 文本渲染
        /// </summary>
        internal override void InitTxtRender()
        {
            //Text渲染
            var tb = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap,
            };
            // Page size follows the text block's rendered height; see Tb_SizeChanged.
            tb.SizeChanged += Tb_SizeChanged;
            tb.SetBinding(
                TextBlock.TextProperty,
                new Binding(nameof(Text))
                {
                    Mode = BindingMode.OneWay,
                    Source = this
                });

            //DockPanel包装TextBlock对象
            var dockPanel = new DockPanel()
            {
                LastChildFill = false
            };

            //滚动条渲染
            var scrollBar = new System.Windows.Controls.Primitives.ScrollBar();
            // The scroll bar's thumb matches one page and its range is the file length, both in
            // kilobytes.
            scrollBar.SetBinding(
                System.Windows.Controls.Primitives.ScrollBar.ViewportSizeProperty,
                new Binding(nameof(ReadMaxByte))
                {
                    Mode = BindingMode.OneWay,
                    Source = this
                });
            scrollBar.SetBinding(
                System.Windows.Controls.Primitives.ScrollBar.MaximumProperty,
                new Binding(nameof(FileLength))
                {
                    Mode = BindingMode.OneWay,
                    Source = this
                });
            scrollBar.ValueChanged += ScrollBar_ValueChanged;

            //设置滚动条在右侧防止
            DockPanel.SetDock(scrollBar, Dock.Right);
            dockPanel.Children.Add(scrollBar);

            //设置Text对象在顶部防止
            DockPanel.SetDock(tb, Dock.Top);
            dockPanel.Children.Add(tb);

            txtElement = dockPanel;
            // Triggers the first page load once the element exists.
            ReadSeek = 0;
        }

        /// <summary>
        /// 初始化文本渲染元素
        /// </summary>
        /// <param name="fileName"></param>
        internal override void InitFile(string fileName)
        {
            FilePath = fileName;
            readStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            // Length in whole kilobytes, rounded up; for example 150,500 bytes gives 147.
            FileLength = (long)Math.Ceiling(readStream.Length / 1024d);
            // Detection reads from the stream's current position and moves it, so BytesQueue must
            // seek for itself.
            Encoding = Detect(readStream);
            bytesQueue = new BytesQueue((ReadMaxByte * 2), readStream,Encoding);
            bytesQueue.ReadBytes(0, ReadMaxByte);
        }

        private void ReadFile()
        {
            // Reads run on a worker thread; the lock keeps two reads, or a read and a page-size
            // change, from sharing the stream position at once.
            lock (readLock)
            {
                // A read scheduled before the file was closed finds no stream and reads nothing.
                if (readStream == null) return;
                bytesQueue.ReadBytes(ReadSeek, ReadMaxByte);
                Text = bytesQueue.CopyToString();
            }
        }

        private void ShowWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ReadSeek = 0;
            OnFileOpened(EventArgs.Empty);
        }

        private void ShowWindow_Closed(object sender, EventArgs e)
        {
            OnFileClosed(EventArgs.Empty);
            CloseFile();
        }

        private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScrollBar scroller = sender as ScrollBar;
            //还是需要计算百分比
            var valueRate = (scroller.Value / scroller.Maximum);
            ReadSeek = (long)Math.Round(FileLength * valueRate,0);
        }

        private void Tb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var tb = sender as TextBlock;
            // Grows or shrinks the page by how much panel height the text fills; text half the
            // panel's height doubles the page.
            var rate = txtElement.ActualHeight / tb.ActualHeight;
            ReadMaxByte= (int)Math.Ceiling(ReadMaxByte * rate);
            ("Tb_SizeChanged:"+ ReadMaxByte).WriteToConsoleLine();
        }

        private void ShowWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
