/*
 * View model for the file list. It exposes MateGlobal's file collection and current file, builds a
 * page list for the current file with a trailing empty page, and adds new files both locally and
 * through the web interface.
 */
using Dict = Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Mate.WebInteraction;
using Com.Zenvelin.MateFiles.Pages;
using System.Collections.ObjectModel;

namespace Com.Zenvelin.Mate.ViewModels
{
    public class FilesModel : NotifyProperty
    {
        public ObservableCollection<Dict.FileContent> FileContents { get { return Global.FileContents; } }
        public MateGlobal Global { get { return MateGlobal.Instance; } }

        private bool isEnterSpecilWord;
        public bool IsEnterSpecilWord
        {
            get
            {
                return this.isEnterSpecilWord;
            }
            set
            {
                this.isEnterSpecilWord = value;
                base.SetPropretyChanged(this, "IsEnterSpecilWord");
            }
        }

        public SlidePages CurPages
        {
            get
            {
                if (Global.CurrentFile == null) return null;
                // A new SlidePages is built on every read, with SlidePage.Empty appended, so a
                // file with 3 pages shows 4 entries.
                SlidePages pages = new SlidePages(Global.CurrentFile.SlidePages);
                pages.Add(SlidePage.Empty);
                return pages;
            }
        }

        public FilesModel()
        {

        }

        internal FileContent AddNew()
        {
            var file = new FileContent() { HasChanged = false };
            // A new file lands at index 1 whenever the list is non-empty: with 1 file it is
            // appended at 1, with 5 it is inserted at 1; with none it goes to 0.
            if (FileContents.Count > 1)
            {
                FileContents.Insert(1, file);
            }
            else
                FileContents.Add(file);

            // The web create runs after the local insert, so the file appears in the list before
            // the call returns.
            WebInterfaces.Main.CreateFile(file);

            return file;
        }
    }
}
