/*
 * Renders slides of a presentation to PNG files through PowerPoint automation. ExportPPT2ImageFile
 * checks the options, opens the file in a new PowerPoint application object, and exports either
 * every slide as numbered files or the first slide under the thumbnail name. Whatever the outcome,
 * its finally block closes the presentation, releases the COM objects and forces garbage
 * collection.
 */
namespace Com.Zenvelin.Cloud
{
    using log4net;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.PowerPoint;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;

    public static class PPTThumbHelper
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Throws before PowerPoint is started when width or height is not positive, the input file
        /// is missing, or no output folder is given. Returns false for a presentation with no
        /// slides and true otherwise; exceptions from PowerPoint are rethrown after the cleanup in
        /// finally.
        /// </summary>
        public static bool ExportPPT2ImageFile(ExportOptions options)
        {
            if ((options.OutWidth <= 0) || (options.OutHeight <= 0))
            {
                throw new Exception("宽高不对");
            }
            if (string.IsNullOrEmpty(options.FilePath) || !File.Exists(options.FilePath))
            {
                throw new Exception("输入文件路径不对");
            }
            if (string.IsNullOrEmpty(options.OutDir))
            {
                throw new Exception("不知道在哪输出");
            }
            Microsoft.Office.Interop.PowerPoint.Application Applications = new Microsoft.Office.Interop.PowerPoint.Application();
            Presentation presentation = null;
            try
            {
                string fullPath = Path.GetFullPath(options.FilePath);
                fullPath = string.Format("{0}::{1}::", fullPath, "123456");
                // ReadOnly, Untitled and WithWindow are all false, so the file opens editable,
                // under its own name, with no window.
                presentation = Applications.Presentations.Open(fullPath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoFalse);
                if (!Directory.Exists(options.OutDir))
                {
                    Directory.CreateDirectory(options.OutDir);
                }
                string outDir = options.OutDir;
                // Combine inserts a separator when OutDir does not already end with one.
                string imagefilePath = Path.Combine(new string[] { outDir, options.OutThumbnailName });
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(options.FilePath);
                int count = presentation.Slides.Count;
                if (count == 0)
                {
                    return false;
                }
                if (options.ExportAll)
                {
                    // PowerPoint's Slides collection is 1-based, so three slides give 1.png, 2.png
                    // and 3.png directly in OutDir, and OutThumbnailName is ignored.
                    for (int i = 1; i <= count; i++)
                    {
                        string filePath = outDir + @"\" + string.Format("{0}.png", i);
                        presentation.Slides[i].Export(filePath, "png", options.OutWidth, options.OutHeight);
                    }
                    return true;
                }
                // With ExportAll off, only slide 1 is exported, to OutDir combined with
                // OutThumbnailName.
                presentation.Slides[1].Export(imagefilePath, "png", options.OutWidth, options.OutHeight);
                return true;
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                if (presentation != null)
                {
                    // The presentation is closed before the open-presentation count is checked
                    // below, so this file no longer counts toward it.
                    presentation.Close();
                    Marshal.FinalReleaseComObject(presentation);
                    presentation = null;
                }
                if (Applications != null)
                {
                    // The application is quit only when no other presentation is open in it;
                    // the COM reference is always released.
                    if (Applications.Presentations.Count == 0)
                    {
                        log.Info("没有其他打开的演示文稿，结束ppt");
                        Applications.Quit();
                    }
                    Marshal.FinalReleaseComObject(Applications);
                    Applications = null;
                }
                // Collecting twice, with a wait after each round, lets objects freed by finalizers
                // in the first round be collected in the second.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// ExportAll starts as true and OutThumbnailName as "thumbnail.png". FilePath, OutDir,
        /// OutWidth and OutHeight have no usable defaults and must be set, or the export throws.
        /// </summary>
        public class ExportOptions
        {
            public ExportOptions()
            {
                this.ExportAll = true;
                this.OutThumbnailName = "thumbnail.png";
            }

            public string FilePath { get; set; }

            public int OutHeight { get; set; }

            public string OutDir { get; set; }

            public string OutThumbnailName { get; set; }

            public int OutWidth { get; set; }

            public bool ExportAll { get; set; }
        }
    }
}
