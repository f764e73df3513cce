using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace Com.Zenvelin.MateFiles.Pages
{
    /// <summary>
    /// One whiteboard file: its id, version, owner and pages. Saved as JSON (.ijson) and sent in
    /// the same form by the server; only members marked JsonProperty are written.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FileContent : IDisposable
    {
        private SlidePages slidePages;

        public FileContent()
        {
            FileId = Guid.NewGuid().ToString("N");
            SlidePages = new SlidePages();
        }

        [JsonProperty("fileId")]
        public string FileId { get; set; }

        /// <summary>
        /// The server's version of the file; it goes up with every saved change.
        /// </summary>
        [JsonProperty("fileVer")]
        public int Filever { get; set; }

        /// <summary>
        /// The version as the sync messages carry it.
        /// </summary>
        public string Ver
        {
            get { return Filever.ToString(); }
        }

        /// <summary>
        /// The id of the user the file belongs to; null or "-1" when nobody is signed in.
        /// </summary>
        [JsonProperty("owner")]
        public string Owner { get; set; }

        /// <summary>
        /// The last change, in milliseconds since 1970 (the order of the file history).
        /// </summary>
        [JsonProperty("updateTime")]
        public long UpdateTime { get; set; }

        [JsonProperty("pages")]
        public SlidePages SlidePages
        {
            get { return slidePages; }
            set
            {
                if (slidePages != null)
                {
                    slidePages.CollectionChanged -= SlidePages_CollectionChanged;
                }
                slidePages = value ?? new SlidePages();
                slidePages.CollectionChanged += SlidePages_CollectionChanged;
            }
        }

        /// <summary>
        /// Set when a page is added, removed or replaced.
        /// </summary>
        public bool HasChanged { get; set; }

        /// <summary>
        /// True while pages that came from the server are being put in front of the local ones.
        /// </summary>
        public bool IsOnLineInserting { get; set; }

        public int PageCount
        {
            get { return SlidePages.Count; }
        }

        public bool HasPage
        {
            get { return PageCount > 0; }
        }

        /// <summary>
        /// A file without pages is not kept in the cache.
        /// </summary>
        public bool IsEmpty
        {
            get { return PageCount == 0; }
        }

        public int IndexOf(SlidePage page)
        {
            return SlidePages.IndexOf(page);
        }

        public void Remove(SlidePage page)
        {
            SlidePages.Remove(page);
        }

        /// <summary>
        /// Writes the file as JSON; settings null uses the defaults.
        /// </summary>
        public void Save(string path, JsonSerializerSettings settings = null)
        {
            FileUtil.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(this, settings ?? new JsonSerializerSettings()), Encoding.UTF8);
        }

        /// <summary>
        /// Reads a file written by Save; null when it is missing or cannot be read.
        /// </summary>
        public static FileContent Create(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<FileContent>(File.ReadAllText(path, Encoding.UTF8), new ShapeConverter());
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("FileContent.Create " + path, ex);
                return null;
            }
        }

        public void Dispose()
        {
            foreach (SlidePage page in SlidePages)
            {
                page.Dispose();
            }
        }

        private void SlidePages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            HasChanged = true;
        }
    }
}
