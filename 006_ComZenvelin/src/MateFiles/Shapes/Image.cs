/*
 * Models a picture on a page as a shape whose bitmap lives as a file under the temp images folder,
 * named by BakFile. ImageSource loads that file lazily, falling back to a ShapeID-named file and
 * to shared placeholder bitmaps while downloading or after an error. UpdateGeometry copies the
 * Href source into the folder when no file name is set yet, and OnRender draws the bitmap, or a
 * centered placeholder, inside the Location, Width and Height rectangle. Clone (without a Href)
 * and Dispose write the in-memory bitmap to disk through SaveFile, and paths built from BakFile go
 * through GetImagePath, which rejects names resolving outside the images folder.
 */
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Utils;
using static Com.Zenvelin.Utils.ControlsTool;
using Com.Zenvelin.Utils.JsonExtension;
using Com.Zenvelin.WhiteBoard.Enums;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.MateFiles.Shapes
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Image : Shape
    {
        #region 字段
        public string ShapeID = string.Empty;
        private string fileMd5 = "";
        /// <summary>
        /// 图片最大尺寸
        /// </summary>
        public static Size PixelMaxSize = new Size(1920, 1080);
        /// <summary>
        /// 初始图像大小
        /// </summary>
        public static Size DefaultMaxSize;
        /// <summary>
        /// Placeholder bitmaps shared by all images and set in the static constructor; they stay
        /// null if loading fails, which the null check in OnRender tolerates.
        /// </summary>
        private static BitmapImage downLoading;
        public bool IsAppImage = false;
        private static BitmapImage defaultThumbs;
        /// <summary>
        /// 增加一张图片后的大小
        /// </summary>
        public static Size AddOneImgSize = new Size(1534, 863);
        /// <summary>
        /// 增加二张图片后的大小
        /// </summary>
        public static Size AddTwoImgSize = new Size(863, 863);
        /// <summary>
        /// 增加六张图片后的大小
        /// </summary>
        public static Size AddLessSixImgSize = new Size(625, 625);
        /// <summary>
        /// 图片加载图的大小
        /// </summary>
        public static System.Drawing.SizeF DivSize = new System.Drawing.SizeF(0.05f, 0.05f);
        private static BitmapImage errorImage;
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Cached bitmap; while it is null, each read of ImageSource tries to load it from disk
        /// again.
        /// </summary>
        private BitmapSource imageSource;
        private string href;
        private string bakFile;
#endregion 字段

        #region 属性
        /// <summary>
        /// 获取ShapeType类型
        /// </summary>
        public override ShapeType Name
        {
            get
            {
                return ShapeType.image;
            }
        }

        /// <summary>
        ///得到BitmapSource对象
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource ImageSource
        {
            get
            {
                if (imageSource == null)
                {
                    // While downloading or in error, the shared placeholder is returned without
                    // being cached, so the real file is looked up once both flags are cleared.
                    if (IsDownLoading)
                    {
                        return downLoading;
                    }
                    else if (IsErrorImage)
                    {
                        return errorImage;
                    }

                    String imgPath = GetImagePath(BakFile);
                    // GetImagePath gives null for a name outside the images folder and
                    // File.Exists(null) is false, so such a name also falls through to the
                    // ShapeID-named file.
                    if (!File.Exists(imgPath) && !string.IsNullOrEmpty(ShapeID))
                        imgPath = Path.Combine(FileConstants.TempFolder, "images", ShapeID + ".png");
                    if (File.Exists(imgPath))
                    {
                        try
                        {
                            double angle = ImageUtil.GetImageOriAngle(imgPath);
                            BitmapImage bitmap = new BitmapImage();
                            // The field holds the bitmap before EndInit; the catch below resets it
                            // to null if decoding throws.
                            this.imageSource = bitmap;
                            bitmap.BeginInit();
                            // OnLoad reads the whole file during EndInit, so the file is not kept
                            // open and can later be deleted or overwritten.
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.UriSource = new Uri(imgPath);
                            // The angle is brought into 0 to 359, divided by 90 and truncated by
                            // the cast: 90 gives Rotate90, -90 becomes 270 and gives 3, Rotate270,
                            // and 45 gives 0.5, truncated to Rotate0.
                            bitmap.Rotation = (System.Windows.Media.Imaging.Rotation)(((angle + 360) % 360) / 90);
                            bitmap.EndInit();

                        }
                        catch (Exception ex)
                        {
                            log.Error("ImageSource", ex);
                            // A file that fails to decode is deleted, so the next read finds no
                            // file and returns null, which OnRender draws as the downloading
                            // placeholder.
                            imageSource = null;
                            FileUtil.DeleteFile(imgPath, false);
                        }
                    }
                }
                return imageSource;
            }
            set
            {
                imageSource = value;
            }
        }

        /// <summary>
        /// 获取相对原始物体大小的比值，如果为true，代表此图元大小不随画板大小改变
        /// </summary>
        public override bool KeepScale
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 获取是否可以改变大小
        /// </summary>
        public override bool Resizable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 鼠标右键
        /// </summary>
        public override MenuType MenuType
        {
            get
            {
                return MenuType.image | MenuType.ScreenShot | MenuType.CanMove | MenuType.CanResize | MenuType.CanRotate;
            }
        }
        #endregion


        /// <summary>
        /// 网络地址
        /// </summary>
        [JsonProperty("url")]
        public string Href
        {
            get
            {
                return href;
            }
            set
            {
                if (href != value)
                {
                    href = value;
                }
            }
        }
        /// <summary>
        /// 文件地址
        /// </summary>
        [JsonProperty("bakFile")] public string BakFile
        {
            get
            {
                // Reading BakFile assigns a name on first use from the object's hash code, for
                // example 12345678.png, so any read, serialization included, fixes the name for
                // this instance.
                if (string.IsNullOrEmpty(bakFile))
                {
                    bakFile = this.GetHashCode().ToString() + ".png";
                }
                return bakFile;
            }
            set
            {
                if (bakFile != value)
                {
                    bakFile = value;
                }
            }
        }
        public bool IsDownLoading { set; get; }

        public bool IsErrorImage { set; get; }

        [JsonProperty("md5")]
        public string FileMd5
        {
            get
            {
                // The MD5 is computed only once the stored file exists; an empty result is not
                // cached, so a later read tries again.
                if (string.IsNullOrEmpty(fileMd5))
                {
                    String imgPath = GetImagePath(BakFile);
                    if (File.Exists(imgPath))
                        fileMd5 = FileUtil.GetFileMD5(imgPath);
                }
                return fileMd5;
            }

            set
            {
                fileMd5 = value;
            }
        }
        /// <summary>
        /// 构造器
        /// </summary>
        public Image()
        {
            // New images start at (100, 100) with a 200 by 200 size until a caller sets real
            // values.
            Location = new Point(100, 100);
            Width = 200;
            Height = 200;
        }

        static Image()
        {
            // Failures are swallowed so the type still initializes; DefaultMaxSize is assigned
            // first and is therefore set even when a bitmap fails to load.
            try
            {
                DefaultMaxSize = new Size(478, 478);
                defaultThumbs =
                           new BitmapImage(new Uri(@"pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/defaultThumbs.png",
                           UriKind.RelativeOrAbsolute));
                downLoading =
                           new BitmapImage(new Uri(@"pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/downLoading.png",
                           UriKind.RelativeOrAbsolute));
                errorImage =
                           new BitmapImage(new Uri(@"pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/errorImage.png",
                           UriKind.RelativeOrAbsolute));
            }
            catch
            {

            }
        }

        /// <summary>
        /// 通过图片生成Image对象
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static Image CreateFrom(String file)
        {
            return new Image();
        }

        /// <summary>
        /// 克隆
        /// </summary>
        public override Shape Clone()
        {
            // base.Clone creates the instance through Shape.TryParse(Name), which yields an Image
            // here, and copies style, size, location and page data.
            Image image = base.Clone() as Image;
            // Without a Href the bitmap may exist only in memory, so it is written out first,
            // letting the clone read the same file through the shared bakFile name.
            if (string.IsNullOrEmpty(this.Href))
                SaveFile();
            image.Href = this.Href;
            image.UnionAtoms = this.UnionAtoms;
            image.Owner = this.Owner;
            // Copied only when set; otherwise the clone's own BakFile getter later gives it a name
            // from its own hash code.
            if (!String.IsNullOrEmpty(bakFile))
                image.bakFile = bakFile;
            return image;
        }

        /// <summary>
        /// 更新几何形状
        /// </summary>
        public override void UpdateGeometry()
        {
            // With a Href but no file name yet, the BakFile getter creates the name, and the Href
            // source is copied into the images folder under it, overwriting any file already
            // there.
            if (String.IsNullOrEmpty(bakFile) && !String.IsNullOrEmpty(Href))
            {
                String imgPath = GetImagePath(BakFile);
                if (imgPath != null)
                    FileUtil.CopyFile(Href, imgPath, true);
            }
            // Only a dirty image rebuilds its rectangle; the Geometry getter sets Dirty before
            // calling here, so a cleared geometry is rebuilt.
            if (Dirty)
            {
                Geometry = new RectangleGeometry(new Rect(Location, new Size(Width, Height)));
            }
        }

        public override void OnRender(DrawingContext drawingContext)
        {
            if (!Dirty)
                return;
            // Dirty is cleared before drawing, so an exception caught below leaves the image
            // undrawn until it is marked dirty again.
            UpdateGeometry();
            base.Dirty = false;

            //绘制画笔和画刷
            Pen pen = AtomAttr.GetPen();
            Brush brush = AtomAttr.GetBrush(PageFilePath);
            // ScaleMatrix carries the shape's rotation and is applied inside the page transform.
            MatrixTransform rotateTransform = new MatrixTransform(ScaleMatrix);

            try
            {
                drawingContext.PushTransform(PageTransform);
                drawingContext.PushTransform(rotateTransform);
                System.Windows.Media.ImageSource img = this.ImageSource;
                bool isdownLoad = false;
                // A missing bitmap is drawn as the downloading placeholder instead of being
                // skipped.
                if (img == null)
                {
                    img = downLoading;
                    isdownLoad = true;
                }
                if ((img != null) && (Width > 0) && (Height > 0))
                {
                    Rect imgRect = new Rect(Location, new Size(Width, Height));
                    // The frame needs a line width of at least 0.1; reading LineSize on an image
                    // writes -1 into its style, which suppresses the frame.
                    if (AtomAttr.Line.Width >= 0.1)
                        drawingContext.DrawRectangle(brush, pen, imgRect);
                    if (IsDownLoading || isdownLoad)
                    {
                        pen = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DCDCDC")), 1);
                        brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E5E5E5"));
                        drawingContext.DrawRectangle(brush, pen, imgRect);
                        // The placeholder keeps a 640 by 343 shape, scaled by the smaller ratio
                        // and centered: a 200 by 200 image gives scale 0.3125, size 200 by 107.19
                        // and a vertical offset of 46.41.
                        double scaleX = Width / 640;
                        double scaleY = Height / 343;
                        double scale = Math.Min(scaleX, scaleY);
                        Size downloadSize = new Size(640 * scale, 343 * scale);
                        Point leftTop = Location + new Vector((Width - downloadSize.Width) / 2, (Height - downloadSize.Height) / 2);
                        Rect downloadRect = new Rect(leftTop, downloadSize);
                        drawingContext.DrawRectangle(new ImageBrush(img), null, downloadRect);
                    }
                    else
                    {
                        drawingContext.DrawImage(img, imgRect);
                    }
                }

                drawingContext.Pop();
                drawingContext.Pop();
            }
            catch (Exception ex)
            {
                log.Error("Image OnRender", ex);
            }
        }

        /// <summary>
        /// 是否相等，避免轮训刷新图元
        /// </summary>
        public override bool ShapeEquals(object obj)
        {
            Image image = obj as Image;

            // Two images count as equal when bounds, location and rotation match, compared through
            // their string forms; file name, source and bitmap are not compared.
            if (image != null && this.Bound.ToString() == image.Bound.ToString() && this.Location.ToString() == image.Location.ToString())
                if (this.Rotate == image.Rotate)
                    return true;

            return false;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Saving runs on a pool thread, and the bitmap is released only after it has been
            // written out. Frozen first, so the pool thread may read it.
            if (imageSource != null && imageSource.CanFreeze)
            {
                imageSource.Freeze();
            }
            // The ImageSource setter clears the bitmap even when SaveFile wrote nothing because
            // the file already existed or the path was rejected.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                SaveFile();
                ImageSource = null;
            });
        }

        private void SaveFile()
        {
            // Nothing to write without a bitmap; BakFile is not read in that case, so no name gets
            // assigned.
            if (imageSource == null)
            {
                return;
            }

            String imgPath = GetImagePath(BakFile);
            if (imgPath == null)
            {
                return;
            }
            // Only a missing file is written; an existing file is kept as it is.
            if (!File.Exists(imgPath))
            {
                try
                {
                    String dirPath = Path.GetDirectoryName(imgPath);
                    FileUtil.CreateDirectory(dirPath);
                    ImageFormat format = ImageFormat.PNG;
                    // The list index is cast to ImageFormat, so this order has to match that
                    // enum's values: .jpg 0, .bmp 1, .png 2, .gif 3, .tif 4. An extension such as
                    // .GIF is lowercased to index 3; one not listed keeps PNG.
                    List<String> fileTypes = new List<String>() { ".jpg", ".bmp", ".png", ".gif", ".tif" };
                    int idx = fileTypes.IndexOf(Path.GetExtension(BakFile).ToLower());
                    if (idx > -1)
                        format = (ImageFormat)idx;
                    if (ImageUtil.SaveImage(imageSource, imgPath, format))
                    {
                        FileUtil.SetAccessRule(dirPath);
                    }
                    else
                    {
                        // A failed save clears the name, so the next read of BakFile generates a
                        // fresh hash-based name.
                        BakFile = null;
                    }

                }
                catch (Exception ex)
                {
                    log.Error("Image SaveFile", ex);
                    // A partly written file is removed so the ImageSource getter does not try to
                    // decode it later.
                    if (File.Exists(imgPath))
                        FileUtil.DeleteFile(imgPath, true);
                }
            }
        }

        /// <summary>
        /// 获取图片目录下的文件路径，不在图片目录内时返回null
        /// </summary>
        private static string GetImagePath(string fileName)
        {
            string baseDir = Path.GetFullPath(Path.Combine(FileConstants.TempFolder, "images"));
            // A null fileName makes Path.Combine throw; the BakFile getter never returns null or
            // empty.
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            // The trailing separator keeps a sibling folder such as images2 from passing the
            // prefix test; a name like ..\a.png, or a rooted path elsewhere, resolves outside the
            // folder and gives null.
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

    }
}
