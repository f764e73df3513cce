/*
 * Per-user file helper kept as a lazily created singleton. Init fixes the cache and thumbnail
 * folders under the user's id, and the page methods insert, delete and move SlidePages in the
 * current FileContent. CurContent falls back to MateGlobal's current file until CreateFile sets
 * its own. Init takes effect once; UnInit only clears the flag so a later Init can set new
 * folders.
 */
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.MateFiles.Pages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Com.Zenvelin.MateFiles.FileHelpers
{
    class FileHelper : IHelper, IDisposable
    {
        private static FileHelper helper;
        private bool isInit;

        private string cacheFolder;
        public string CacheFolder
        {
            get {   return cacheFolder; }
            set {   cacheFolder = value; }
        }

        private string thumbsFolder;
        public string ThumbsFolder
        {
            get { return thumbsFolder; }
            set { thumbsFolder = value; }
        }

        private FileContent curContent = null;
        public FileContent CurContent
        {
            get
            {
                if (curContent == null)
                {
                    return MateGlobal.Instance.CurrentFile;
                }
                return curContent;
            }
            set { curContent = value; }
        }

        public FileHelper()
        {

        }

        public static FileHelper Instances()
        {
            // Created on first call; after UnInstances the next call gives a fresh, uninitialised
            // instance.
            if (helper == null)
            {
                helper = new FileHelper();
            }
            return helper;
        }

        public static bool UnInstances()
        {
            if (helper != null)
            {
                helper.UnInit();
                helper = null;
            }
            return true;
        }

        public void Dispose()
        {
            UnInit();
        }

        public void Init(object objs)
        {
            // Repeat calls are ignored until UnInit, so the first id wins.
            if (isInit == true)
            {
                return;
            }
            isInit = true;

            // An id of 42 gives <CacheFolder>\42; a null id leaves both folders at their base
            // paths.
            CacheFolder = System.IO.Path.Combine(Constant.Constants.CacheFolder, objs == null ? "" : objs.ToString());
            ThumbsFolder = System.IO.Path.Combine(Constant.Constants.ThumbsFolder, objs == null ? "" : objs.ToString());
        }

        public void UnInit()
        {
            if (isInit == true)
            {
                isInit = false;
            }
        }

        public FileContent LoadFile(string strFilePath)
        {
            return FileContent.Create(strFilePath);
        }

        public bool SaveFile(FileContent fileContent, string strFilePath = null)
        {
            if (string.IsNullOrEmpty(strFilePath))
            {
                // The default path is <CacheFolder>\<FileId>.ijson, so Init must have run first;
                // with CacheFolder null, Path.Combine throws ArgumentNullException.
                strFilePath = Path.Combine(CacheFolder, fileContent.FileId + ".ijson");
            }

            fileContent.Save(strFilePath);
            return true;
        }

        public FileContent CreateFile()
        {
            // Setting CurContent here stops the fallback to MateGlobal's current file for later
            // page edits.
            CurContent = new FileContent { HasChanged = false };
            return CurContent;
        }

        public SlidePage AddNewPage(ref int index, SlidePage slide = null)
        {
            if (slide == null)
            {
                slide = new SlidePage();
            }
            // A negative index or one at or past PageCount appends instead, and index is
            // rewritten to the new last position.
            if (index >= 0 && index < CurContent.PageCount)
            {
                CurContent.SlidePages.Insert(index, slide);
            }
            else
            {
                CurContent.SlidePages.Add(slide);
                // With 3 pages and index 7, the slide is appended and index becomes 3.
                index = CurContent.PageCount - 1;
            }
            return slide;
        }

        public int DeletePage(SlidePage slidePage, bool needNew = false)
        {
            int index = CurContent.IndexOf(slidePage);
            // A page not in the file returns -1 and nothing changes.
            if (index > -1)
            {
                CurContent.Remove(slidePage);
                // The result points at the previous page: deleting page 2 returns 1, and deleting
                // page 0 gives -1, clamped to 0 below.
                index--;

                if (needNew && CurContent.PageCount == 0)
                {
                    // Here index is -1, so AddNewPage appends and sets index to 0.
                    AddNewPage(ref index);
                }
                if (index < 0) index = 0;
            }
            return index;
        }

        public int MovePageIndex(SlidePage slidePage, int newIdx)
        {
            // newIdx is taken against the list after removal, and out-of-range sends the page
            // to the end.
            CurContent.SlidePages.Remove(slidePage);
            // With 4 pages, moving page 0 to 3 leaves 3 pages after removal; 3 is not below 3, so
            // it is appended and 3 is returned.
            AddNewPage(ref newIdx, slidePage);
            return newIdx;
        }
    }
}
