/*
 * Keeps one shared helper that stores file documents as .ijson files in a cache folder and their
 * thumbnails as PNG files in a thumbs folder. Instances creates it on first use and calls Init,
 * which fixes both folder paths, and every save, load and sync method then builds its paths from
 * those folders. UpdateFileCaches reconciles the locally cached list with a list from the cloud,
 * removing, replacing or adding entries by FileId, and rewrites the cache through SetFileCaches
 * and SaveFile. Failures in the thumbnail and sync methods are logged and turned into empty or
 * unchanged results instead of being thrown.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using static Com.Zenvelin.MateFiles.Pages.FileCollection;

namespace Com.Zenvelin.MateFiles
{
    public class CloudHelper
    {
        #region singleton
        /// <summary>
        /// Single shared instance; set by Instances and cleared by UnInstances.
        /// </summary>
        private static CloudHelper helper;
        #endregion
        #region field
        /// <summary>
        /// Guards Init so the folder paths are set once; UnInit only clears this flag and leaves
        /// both paths as they were.
        /// </summary>
        private bool isInit = false;
        private string cacheFolder;
        private string thumbsFolder;
        #endregion
        #region property
        public string CacheFolder { get { return cacheFolder; } set { cacheFolder = value; } }
        public string ThumbsFolder { get { return thumbsFolder; } set { thumbsFolder = value; } }
        #endregion
        ILog log = LogManager.GetLogger("CloudHelper");
        #region constructor
        private CloudHelper()
        {
        }
        #endregion
        #region instance
        /// <summary>
        /// Creates the instance on first call and initialises it with null, so both folders become
        /// the base Constants folders themselves, because combining with an empty string leaves the
        /// first path unchanged. Later calls return the same object without calling Init again.
        /// </summary>
        public static CloudHelper Instances()
        {
            if (helper == null)
            {
                helper = new CloudHelper();
                helper.Init(null);
            }
            return helper;
        }

        /// <summary>
        /// Un-initialises and drops the instance so the next Instances call builds and initialises
        /// a fresh one; returns true whether or not an instance existed.
        /// </summary>
        public static bool UnInstances()
        {
            if (helper != null)
            {
                helper.UnInit();
                helper = null;
            }
            return true;
        }
        #endregion
        #region method
        /// <summary>
        /// When objs is given, its text becomes a subfolder under both base folders, for example
        /// "u1" gives CacheFolder/u1 and ThumbsFolder/u1. A second call while initialised is
        /// ignored, so switching to a different subfolder needs UnInit first.
        /// </summary>
        public void Init(object objs)
        {
            if (isInit)
                return;

            isInit = true;

            // 绝对路径初始化
            CacheFolder = System.IO.Path.Combine(Constants.CacheFolder, (objs?.ToString() ?? ""));
            ThumbsFolder = System.IO.Path.Combine(Constants.ThumbsFolder, (objs?.ToString() ?? ""));
        }

        public void UnInit()
        {
            if (isInit)
                isInit = false;
        }

        public void Dispose()
        {
            UnInit();
        }
        #endregion

        #region f
        /// <summary>
        /// 适应之前的文件，加载需要升级
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public FileContent LoadFile(string strFilePath)
        {
            return FileContent.Create(strFilePath);
        }

        /// <summary>
        /// With no path given, the file goes to CacheFolder under FileId plus .ijson, the same name
        /// that GetFileCaches scans for and UpdateFileCaches deletes. Returns false only for a null
        /// document.
        /// </summary>
        public bool SaveFile(FileContent fileContent, string strFilePath = null)
        {
            if (fileContent == null)
                return false;

            if (string.IsNullOrEmpty(strFilePath))
            {
                strFilePath = System.IO.Path.Combine(CacheFolder, fileContent.FileId + ".ijson");
            }

            fileContent.Save(strFilePath, null);
            return true;
        }

        /// <summary>
        /// Writes a document thumbnail named by FileId and the next version, Filever + 1, so a file
        /// at version 3 produces "id_4.png". A failed compression is only logged and the path is
        /// still returned; any exception returns an empty string instead.
        /// </summary>
        public string SaveThumbsImg(BitmapImage img, FileContent fileContent)
        {
            try
            {
                if (!Directory.Exists(ThumbsFolder))
                {
                    Directory.CreateDirectory(ThumbsFolder);
                }

                string strAbsoluteThumbsPath = System.IO.Path.Combine(ThumbsFolder, string.Format("{0}_{1}.png", fileContent.FileId, fileContent.Filever + 1));

                if (!ImageUtil.CompressImage(ImageUtil.BitmapImageToBitmap(img), strAbsoluteThumbsPath, 360, 640, 80))//增加图片存储的大小  改成现在的就够了  多了反而不好使
                {
                    log.Debug("SaveThumbsImg: 压缩缩略图失败");
                }

                return strAbsoluteThumbsPath;
            }
            catch (Exception ex)
            {
                log.Error("SaveThumbsImg:" + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Copies an already encoded image stream to a PNG whose name adds the current file time
        /// after slide Id and PageVer + 1, so repeated saves of one page version get distinct
        /// names. The stream is rewound before copying and is closed and disposed here, so the
        /// caller must not use it afterwards.
        /// </summary>
        public string SaveSliderThumbWithMemoryStream(System.IO.MemoryStream ms, Com.Zenvelin.MateFiles.Pages.SlidePage slide)
        {
            try
            {
                if (!Directory.Exists(ThumbsFolder))
                {
                    Directory.CreateDirectory(ThumbsFolder);
                }

                string strAbsoluteThumbsPath = System.IO.Path.Combine(ThumbsFolder, string.Format("{0}_{1}_{2}.png", slide.Id, slide.PageVer + 1, DateTime.Now.ToFileTime().ToString()));
                using (FileStream op = new FileStream(strAbsoluteThumbsPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    ms.Position = 0;
                    ms.CopyTo(op);
                    ms.Flush();
                    ms.Close();
                    ms.Dispose();

                    op.Flush();
                    op.Close();
                    op.Dispose();
                }
                return strAbsoluteThumbsPath;
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Same as the document overload, but the name comes from slide Id and PageVer + 1.
        /// </summary>
        public string SaveThumbsImg(BitmapImage img, Com.Zenvelin.MateFiles.Pages.SlidePage slide)
        {
            try
            {
                if (!Directory.Exists(ThumbsFolder))
                {
                    Directory.CreateDirectory(ThumbsFolder);
                }

                string strAbsoluteThumbsPath = System.IO.Path.Combine(ThumbsFolder, string.Format("{0}_{1}.png", slide.Id, slide.PageVer + 1));

                if (!ImageUtil.CompressImage(ImageUtil.BitmapImageToBitmap(img), strAbsoluteThumbsPath, 360, 640, 80))//增加图片存储的大小  改成现在的就够了  多了反而不好使
                {
                    log.Debug("SaveThumbsImg: 压缩缩略图失败");
                }

                return strAbsoluteThumbsPath;
            }
            catch (Exception ex)
            {
                log.Error("SaveThumbsImg:" + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null when no cache folder is set or the folder does not exist, and an empty
        /// collection when it exists but holds no .ijson files. Entries for which LoadFile returns
        /// null are left out.
        /// </summary>
        public FileCollection GetFileCaches()
        {
            if (string.IsNullOrEmpty(CacheFolder))
                return null;

            var di = new DirectoryInfo(CacheFolder);
            if (di.Exists)
            {
                var files = di.GetFiles("*.ijson");
                var retfiles = new FileCollection();
                foreach (var f in files)
                {
                    var content = LoadFile(f.FullName);
                    if (content != null)
                    {
                        retfiles.Add(content);
                    }
                }
                return retfiles;
            }
            return null;
        }

        /// <summary>
        /// Saves each non-empty entry to its default cache path. An exception stops the loop and is
        /// logged, so later entries stay unsaved, yet the method still returns true.
        /// </summary>
        public bool SetFileCaches(FileCollection fileContents)
        {
            try
            {
                foreach (var fc in fileContents)
                {
                    if (!fc.IsEmpty)
                        SaveFile(fc);
                }
            }
            catch (Exception ex)
            {
                log.Error("SetFileCaches", ex);
            }
            return true;
        }

        /// <summary>
        /// Reconciles the local list with the cloud list by FileId and returns the same list
        /// object, sorted by FileType.HISTORY. Example: local {A v1, B v2} and cloud {A v2, C v1}
        /// end as {A v2, C v1}. B is removed and its cache file deleted, A is replaced by the cloud
        /// entry, C is appended, and the whole list is rewritten. A null cloud list only sorts.
        /// </summary>
        public FileCollection UpdateFileCaches(FileCollection files, FileCollection cloudfiles)
        {
            try
            {
                if (cloudfiles != null)
                {
                    bool upload = false;
                    // Walks backwards so that removing an entry does not shift the indices still
                    // to be visited; empty entries are never compared or removed.
                    for (int i = files.Count - 1; i > -1; i--)
                    {
                        var file = files[i];
                        if (!file.IsEmpty)
                        {
                            var cfile = cloudfiles.Find(x => x.FileId == file.FileId);
                            if (cfile == null)
                            {
                                files.Remove(file);
                                FileUtil.DeleteFile(System.IO.Path.Combine(CacheFolder, file.FileId + ".ijson"), false);
                                upload = true;
                            }
                            else if (file.Filever != cfile.Filever)
                            {
                                files[i] = cfile;
                                upload = true;
                            }
                        }
                    }

                    // Cloud entries with no local FileId match are new to this machine and are
                    // appended.
                    var cacheExtFiles = cloudfiles.FindAll(x => files.Find(y => y.FileId == x.FileId) == null);
                    if (cacheExtFiles != null && cacheExtFiles.Count > 0)
                    {
                        upload = true;
                        foreach (var curFile in cacheExtFiles)
                        {
                            files.Add(curFile);
                        }
                    }

                    // The cache is rewritten only when something changed; the sort below runs
                    // either way.
                    if (upload)
                    {
                        SetFileCaches(files);
                    }
                }
                // Sorting is inside the try, so an earlier exception leaves the list unsorted. A
                // null files argument is logged and returned as null.
                files.Sort(FileType.HISTORY);
            }
            catch (Exception ex)
            {
                log.Error("UpdateFileCaches", ex);
            }
            return files;
        }

        #endregion

    }
}
