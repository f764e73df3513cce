// Stands in for NetOffice.WordApi.Application and Documents (NetOffice's wrapper of Word's
// automation interface): a plain host stand-in, not a Word. It keeps the documents opened
// through it and raises Word's open and close events; it shows no window.
namespace NetOffice.WordApi
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public delegate void Application_DocumentOpenEventHandler(Document Doc);

    public delegate void Application_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);

    public class Application : IDisposable
    {
        private static Application running;

        /// <summary>
        /// Starts a Word; it is the running one until it quits.
        /// </summary>
        public Application()
        {
            Documents = new Documents(this);
            running = this;
        }

        /// <summary>
        /// The Word started in this process and not quit yet, or null.
        /// </summary>
        public static Application GetActiveInstance()
        {
            return running;
        }

        public event Application_DocumentOpenEventHandler DocumentOpenEvent;

        public event Application_DocumentBeforeCloseEventHandler DocumentBeforeCloseEvent;

        public Documents Documents { get; }

        public bool Visible { get; set; }

        /// <summary>
        /// Closes every document, then Word.
        /// </summary>
        public void Quit(object saveChanges = null)
        {
            foreach (Document document in Documents.Items.ToArray())
            {
                document.Close(saveChanges);
            }
            Dispose();
        }

        /// <summary>
        /// Lets go of this Word: GetActiveInstance no longer finds it.
        /// </summary>
        public void Dispose()
        {
            if (running == this)
            {
                running = null;
            }
        }

        internal void OnDocumentOpen(Document document)
        {
            DocumentOpenEvent?.Invoke(document);
        }

        internal bool OnDocumentBeforeClose(Document document)
        {
            bool cancel = false;
            DocumentBeforeCloseEvent?.Invoke(document, ref cancel);
            return cancel;
        }
    }

    public class Documents
    {
        private readonly Application application;
        internal readonly List<Document> Items = new List<Document>();

        internal Documents(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// Opens a document (the other arguments are Word's options: conversions, read-only,
        /// recent files) and raises DocumentOpenEvent.
        /// </summary>
        public Document Open(object fileName, object confirmConversions, object readOnly, object addToRecentFiles)
        {
            var document = new Document(application, Path.GetFullPath((string)fileName));
            Items.Add(document);
            application.OnDocumentOpen(document);
            return document;
        }

        /// <summary>
        /// Word 2002's Open; the same here.
        /// </summary>
        public Document Open2002(object fileName, object confirmConversions, object readOnly, object addToRecentFiles)
        {
            return Open(fileName, confirmConversions, readOnly, addToRecentFiles);
        }
    }
}
