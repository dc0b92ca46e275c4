namespace Lornetec.CompareMessaging.FileAccessUtils
{
    /// <summary>
    /// What to save and where. The content comes from SourceDataRaw (serialized to JSON),
    /// SourceData or SourceFilePath, checked in that order.
    /// </summary>
    public class FileSaveParams
    {
        /// <summary>
        /// The storage key; in local mode it is resolved to a path under the local storage root.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// An object saved as its JSON text.
        /// </summary>
        public object SourceDataRaw { get; set; }

        public byte[] SourceData { get; set; }

        public string SourceFilePath { get; set; }

        /// <summary>
        /// True saves to the local disk, false uploads to S3.
        /// </summary>
        public bool SaveLocally { get; set; }
    }
}
