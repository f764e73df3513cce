/*
 * Static settings shared by the page and shape code: a file version, default font and shape sizes,
 * polygon and radius rates, the selection outline brush, thickness and grip sizes, and pack URIs
 * for bundled placeholder images. It also gives a per-executable data folder under the common
 * application data directory, built on first read and then cached. MainScale reports the primary
 * screen size as a ratio of a 3840x2160 reference. The public static fields that are not readonly
 * can be reassigned at runtime by any caller.
 */
using Com.Zenvelin.Plugin;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles
{
    public class FileConstants
    {
        public static string FileVersion = "1";

        public const double DefaultFontSize = 28;

        private static string tempFolder = "";

        public static string TempFolder
        {
            get
            {
                // Computed once and cached: CommonApplicationData\Zenvelin\<entry exe name>.
                if (string.IsNullOrEmpty(tempFolder))
                {
                    string exeName = null;
                    // GetEntryAssembly can return null, for example when hosted from unmanaged
                    // code, and reading Location then throws, so the fixed name is used instead.
                    try
                    {
                        exeName = System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);
                    }
                    catch
                    {
                        exeName = "RG_IIB_Mate";
                    }

                    // Only the path is built here and the folder is not created, so callers must
                    // create it before writing to it.
                    tempFolder = System.IO.Path.Combine(System.Environment.
                        GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Zenvelin", exeName);
                }

                return tempFolder;
            }
        }

        public static double DefaultSize = 200;

        public static float DefaultPolygonRate = (float)0.25;
        public static float DefaultPolygonRate125 = (float)0.125;
        public static float DefaultPolygonRate135 = (float)0.135;
        public static float DefaultPolygonRate225 = (float)0.225;
        public static float DefaultPolygonRate264 = (float)0.2643;

        public static float DefaultPolygonRate649 = (float)0.64977;

        public static float DefaultRadiusRate = (float)0.16667;

        public static readonly Brush Fill = Brushes.White;

        public static readonly double StrokeThickness = 4;

        /// <summary>
        /// Parsed once when the type is initialized, and every user shares the same brush instance.
        /// </summary>
        public static readonly Brush Stroke = (Brush)new BrushConverter().ConvertFromString("#2978FF");

        public static readonly double GripSize = 20;

        public static readonly double CenterSize = 27;

        /// <summary>
        /// Pack URIs that resolve to images compiled into the WhiteBoard assembly; they load only
        /// when that assembly is reachable from the running application.
        /// </summary>
        public const string DownLoadingStr = "pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/downLoading.png";
        

        public const string DefaultThumbsStr = "pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/defaultThumbs.png";

        public const string GrayThumbsStr = "pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/graythumbs.png";

        public const string ErrorImageStr = "pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/errorImage.png";

        public static System.Windows.Size MainScale
        {
            get
            {
                // Read again on every access, so a change of screen resolution shows up without
                // restarting the application.
                double width = System.Windows.SystemParameters.PrimaryScreenWidth;
                double height = System.Windows.SystemParameters.PrimaryScreenHeight;

                // A 1920x1080 primary screen gives (0.5, 0.5) and a 3840x2160 screen gives (1, 1).
                var wRate = width / 3840;
                var hRate = height / 2160;
                return new System.Windows.Size(wRate, hRate);
            }
        }        
    }
}
