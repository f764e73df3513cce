/*
 * Loads an image file into ImageSource and shows it through an Image whose Source is bound one-way
 * to that property. The Image goes into a new window, or into the ContentControl the caller set in
 * Content. OpenFile closes the previous file, loads the bitmap, builds the element and then picks
 * the host; once the element loads, the host's size changes are hooked and the opened event is
 * raised. RoatPicture and Content_SizeChanged both rebuild one matrix that rotates about the
 * element's centre by the summed angle, then scales it evenly so the rotated bounds fit the host.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Extensions;

namespace Com.Zenvelin.OpenFile
{
    public class ImageOper : FileOperator, IFileOperator, IDisposable
    {
        /// <summary>
        /// 图片格式支持
        /// </summary>
        public const string Support = @"图片|*.jpg;*.png;*.bmp;*.jpeg";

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
        /// 显示的图片
        /// </summary>
        private BitmapSource bitImage = null;

        public BitmapSource ImageSource
        {
            get { return bitImage; }
            set
            {
                bitImage = value;
                // The change notice is what refreshes the bound Image, so setting null here clears
                // the picture.
                SetPropretyChanged(this, nameof(ImageSource));
            }
        }

        /// <summary>
        /// Image图片元素
        /// </summary>
        private FrameworkElement imageElement = null;

        /// <summary>
        /// Summed rotation in degrees; % keeps its size below 360 and keeps its sign, so 270 plus
        /// 180 gives 90 and -90 stays -90.
        /// </summary>
        private double roatAngle = 0;

        public double RoatAngle
        {
            get { return roatAngle; }
        }

        /// <summary>
        /// 图片中心
        /// </summary>
        public Point Center
        {
            get
            {
                // Needs imageElement from an opened file; before layout its actual sizes are 0, so
                // the centre is (0,0).
                return new Point(imageElement.ActualWidth / 2, imageElement.ActualHeight / 2);
            }
        }

        /// <summary>
        /// 图片矩阵
        /// </summary>
        private Matrix matrix = Matrix.Identity;

        public Matrix ScalMatrix
        {
            get { return matrix; }
        }

        /// <summary>
        /// 关闭文件,并郑重退出文件操作
        /// </summary>
        /// <returns></returns>
        public override bool CloseFile()
        {
            if (ImageSource != null)
            {
                ImageSource = null;
            }

            if (showWindow != null)
            {
                // Clearing Content when it is the own window makes the next OpenFile build a new
                // window.
                if (content == showWindow) content = null;
                // Close raises Closed, which ShowWindow_Closed turns into the closed event.
                showWindow.Close();
                showWindow = null;
            }

            return true;
        }

        public override bool OpenFile(string fileName)
        {
            // The check runs before CloseFile, so a missing path leaves the current image shown.
            if (!File.Exists(fileName)) throw new FileNotFoundException($"文件不存在:{fileName}");

            CloseFile();//关闭之前的文件

            InitImage(fileName);//图片初始化
            InitImageRender();//渲染对象初始化

            // With no host set, the window takes the image's pixel size capped at 1920 by 1080, so
            // a 4000 by 3000 image opens at 1920 by 1080.
            if (Content == null)
            {
                showWindow =
                    new Window()
                    {
                        ShowInTaskbar = false,
                        Content = imageElement,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        Width = Math.Min(ImageSource.PixelWidth,1920),
                        Height = Math.Min(ImageSource.PixelHeight,1080),
                    };
                showWindow.Closed += ShowWindow_Closed;
                // The window becomes Content, so CloseFile and the rotation code treat it as the
                // host.
                Content = showWindow;
                showWindow.Show();
            }
            else
            {
                Content.Content = imageElement;
            }
            return true;
        }

        #region 图片操作

        /// <summary>
        /// 旋转图片
        /// </summary>
        /// <param name="angle">旋转角度</param>
        /// <param name="center">旋转中心</param>
        public void RoatPicture(double angle, Point? center = null)
        {
            // Starts from identity on each call, so only roatAngle carries earlier rotations.
            matrix = Matrix.Identity;
            //默认以中心旋转
            if (center == null) center = Center;
            roatAngle = (roatAngle + angle) % 360;
            matrix.RotateAt(roatAngle, center.Value.X, center.Value.Y);

            //给出指定的旋转角度,计算原始长方形旋转后的矩形
            //计算旋转后右边最远点的向量
            Vector vceRight = new Vector(imageElement.RenderSize.Width, imageElement.RenderSize.Height);
            vceRight = matrix.Transform(vceRight);

            //先计算近点
            var orginPoint = matrix.Transform(new Point(0, 0));

            //计算左边最远点的向量
            Vector vceLeft = new Vector(imageElement.RenderSize.Width, -imageElement.RenderSize.Height);
            vceLeft = matrix.Transform(vceLeft);

            //最后计算远点
            var orginLeft = matrix.Transform(new Point(0, imageElement.RenderSize.Height));

            var rectAngle = System.Windows.Rect.Union(new Rect(orginPoint,vceRight), new Rect(orginLeft, vceLeft));
            //旋转之后图片等比缩放
            var rat = Math.Min(Content.ActualWidth / rectAngle.Width, Content.ActualHeight / rectAngle.Height);
            // Scaling about the same centre after the rotation keeps that centre fixed on screen.
            matrix.ScaleAt(rat, rat, center.Value.X, center.Value.Y);
            ("Rect:" + (rectAngle)).WriteToConsoleLine();
            imageElement.RenderTransform = new MatrixTransform(matrix);
        }

        #endregion 图片操作

        #region IDisposable Support

        private bool disposedValue = false;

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

        private void InitImageRender()
        {
            // Each open builds a new Image, so bindings and handlers from an earlier file stay on
            // the old element.
            var image = new Image();
            image.SetBinding(
                Image.SourceProperty,
                new Binding(nameof(ImageSource))
                {
                    Mode = BindingMode.OneWay,
                    Source = this
                });
            imageElement = image;
            imageElement.Loaded += ImageElement_Loaded;
        }

        private void InitImage(string fileName)
        {
            FilePath = fileName;
            ImageSource = ImageUtil.GetSource(FilePath, 0d);
        }

        private void ImageElement_Loaded(object sender, RoutedEventArgs e)
        {
            // The host's size handler is attached only once the element is loaded, when the actual
            // sizes that Center reads have values.
            Content.SizeChanged += Content_SizeChanged;
            OnFileOpened(EventArgs.Empty);
        }


        private void ShowWindow_Closed(object sender, EventArgs e)
        {
            OnFileClosed(EventArgs.Empty);
        }

        private void Content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Skipped until the element is loaded, and while the summed angle is exactly 0.
            // Otherwise it redoes RoatPicture's fit for the new host size at the same angle,
            // without changing roatAngle.
            if (!imageElement.IsLoaded) return;
            if (roatAngle == 0) return;
            matrix = new Matrix();
            //默认以中心旋转
            var center = Center;
            matrix.RotateAt(roatAngle, center.X, center.Y);

            //给出指定的旋转角度,计算原始长方形旋转后的矩形
            //计算旋转后右边最远点的向量
            Vector vceRight = new Vector(imageElement.RenderSize.Width, imageElement.RenderSize.Height);
            vceRight = matrix.Transform(vceRight);

            //先计算近点
            var orginPoint = matrix.Transform(new Point(0, 0));

            //计算左边最远点的向量
            Vector vceLeft = new Vector(imageElement.RenderSize.Width, -imageElement.RenderSize.Height);
            vceLeft = matrix.Transform(vceLeft);

            //最后计算远点
            var orginLeft = matrix.Transform(new Point(0, imageElement.RenderSize.Height));

            var rectAngle = System.Windows.Rect.Union(new Rect(orginPoint, vceRight), new Rect(orginLeft, vceLeft));

            //旋转之后图片等比缩放
            var rat = Math.Min(Content.ActualWidth / rectAngle.Width, Content.ActualHeight / rectAngle.Height);
            matrix.ScaleAt(rat, rat, center.X, center.Y);

            imageElement.RenderTransform = new MatrixTransform(matrix);
        }
    }
}
