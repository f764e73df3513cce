namespace Com.Zenvelin.Courseware.WebInteraction
{
    /// <summary>
    /// One range of a chunked download: part PartNumber (from 1) of PartSize bytes, written to the
    /// part file FileName; ReadLength is its actual length (the last part is shorter).
    /// </summary>
    public class DownChunkModel
    {
        public int PartNumber { get; set; }

        public long PartSize { get; set; }

        public string FileName { get; set; }

        public int ReadLength { get; set; }

        /// <summary>
        /// The file the parts make up.
        /// </summary>
        public string DesFilePath { get; set; }

        public override string ToString()
        {
            return string.Format("[FileName = {0},PartNumber ={1}, PartSize = {2}]", FileName, PartNumber, PartSize);
        }
    }
}
