// Stands in for NetOffice.WordApi.Document, Window, Selection, Paragraphs, Paragraph and Range
// (NetOffice's wrapper of Word's automation interface): an open document as a page count and
// bookmarks (name to page) that the host sets, since the stand-in lays out no text, and a
// selection on one page that GoTo moves. It holds no text: a paragraph's text is empty.
namespace NetOffice.WordApi
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using NetOffice.WordApi.Enums;

    public delegate void Document_CloseEventHandler();

    public class Document
    {
        private readonly Application application;

        internal Document(Application application, string fullName)
        {
            this.application = application;
            FullName = fullName;
            ActiveWindow = new Window(this);
        }

        public event Document_CloseEventHandler CloseEvent;

        public string FullName { get; }

        public Window ActiveWindow { get; }

        /// <summary>
        /// The document's pages; one unless the host says otherwise.
        /// </summary>
        public int PageCount { get; set; } = 1;

        public Dictionary<string, int> Bookmarks { get; } = new Dictionary<string, int>();

        /// <summary>
        /// The one statistic asked for, wdStatisticPages: PageCount.
        /// </summary>
        public int ComputeStatistics(WdStatistic statistic)
        {
            return PageCount;
        }

        /// <summary>
        /// Raises DocumentBeforeCloseEvent; unless a handler cancels, the document closes and
        /// raises CloseEvent.
        /// </summary>
        public void Close(object saveChanges = null)
        {
            if (application.OnDocumentBeforeClose(this))
            {
                return;
            }
            application.Documents.Items.Remove(this);
            CloseEvent?.Invoke();
        }
    }

    public class Window
    {
        internal Window(Document document)
        {
            Selection = new Selection(document);
        }

        public Selection Selection { get; }
    }

    public class Selection
    {
        private readonly Document document;
        private int page = 1;

        internal Selection(Document document)
        {
            this.document = document;
        }

        public Paragraphs Paragraphs { get; } = new Paragraphs();

        /// <summary>
        /// The one information asked for, wdActiveEndPageNumber: the selection's page, from 1.
        /// </summary>
        public object get_Information(WdInformation type)
        {
            return page;
        }

        /// <summary>
        /// Moves the selection to the next or previous page (which), or to the page of the
        /// bookmark named; an unknown bookmark throws as Word does.
        /// </summary>
        public void GoTo(object what, object which, object count, object name)
        {
            if ((WdGoToItem)what == WdGoToItem.wdGoToBookmark)
            {
                if (!document.Bookmarks.TryGetValue((string)name, out int bookmarkPage))
                {
                    throw new COMException("The requested member of the collection does not exist.");
                }
                page = bookmarkPage;
                return;
            }
            int step = (WdGoToDirection)which == WdGoToDirection.wdGoToNext ? 1 : -1;
            page = Math.Max(1, Math.Min(document.PageCount, page + step));
        }
    }

    public class Paragraphs
    {
        /// <summary>
        /// Paragraph index, from 1.
        /// </summary>
        public Paragraph this[int index]
        {
            get { return new Paragraph(); }
        }
    }

    public class Paragraph
    {
        public Range Range { get; } = new Range();
    }

    public class Range
    {
        public string Text { get; set; } = "";
    }
}
