namespace ElraVan.WebHost.ComparisonViewer.Transport
{
    /// <summary>
    /// Payload for the SaveFile bridge message, sent when the web layer wants to save content to disk.
    /// </summary>
    public class SaveFilePayload
    {
        string suggestedName;
        string content;

        /// <summary>
        /// The content to save to the file.
        /// </summary>
        public string Content
        {
            get { return content; }
            set { content = value; }
        }

        /// <summary>
        /// Suggested file name for the save dialog.
        /// </summary>
        public string SuggestedName
        {
            get { return suggestedName; }
            set { suggestedName = value; }
        }

        /// <summary>
        /// String fields start empty rather than null, so a payload built in code always carries
        /// both values even if only one property is set.
        /// </summary>
        public SaveFilePayload()
        {
            content = "";
            suggestedName = "";
        }
    }
}
