using System;

namespace ElraVan.WebHost.ComparisonViewer.Transport
{
    /// <summary>
    /// Options for starting a comparison; unlike the other payloads it has no constructor, so the
    /// strings stay null and the flags false until set.
    /// </summary>
    public class RunComparisonOptions
    {
        string originalSourceInfo;
        string modifiedSourceInfo;
        string profileName;
        bool openInNewTab;
        /// <summary>
        /// Both flags default to false, so a message that leaves them out replaces the current view
        /// and keeps the documents in the order given.
        /// </summary>
        bool swapDocuments;

        /// <summary>
        /// Source describing where to load the original document from.
        /// </summary>
        public string OriginalSourceInfo
        {
            get { return originalSourceInfo; }
            set { originalSourceInfo = value; }
        }

        /// <summary>
        /// Source describing where to load the modified document from.
        /// </summary>
        public string ModifiedSourceInfo
        {
            get { return modifiedSourceInfo; }
            set { modifiedSourceInfo = value; }
        }

        /// <summary>
        /// Comparison profile to run.
        /// </summary>
        public string ProfileName
        {
            get { return profileName; }
            set { profileName = value; }
        }

        /// <summary>
        /// When true, open the comparison result in a new tab rather than replacing the current view.
        /// </summary>
        public bool OpenInNewTab
        {
            get { return openInNewTab; }
            set { openInNewTab = value; }
        }

        /// <summary>
        /// When true, swap original and modified documents before running the comparison.
        /// </summary>
        public bool SwapDocuments
        {
            get { return swapDocuments; }
            set { swapDocuments = value; }
        }
    }
}
