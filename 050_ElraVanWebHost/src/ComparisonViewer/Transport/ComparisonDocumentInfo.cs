using System.Collections.Generic;

namespace ElraVan.WebHost.ComparisonViewer.Transport
{
    /// <summary>
    /// Pair of sources with no constructor, so either side is null until assigned.
    /// </summary>
    public class DocumentSourcesInfo
    {
        string originalSource;
        string modifiedSource;

        /// <summary>
        /// Source describing where to load the original document from.
        /// </summary>
        public string OriginalSource
        {
            get { return originalSource; }
            set { originalSource = value; }
        }

        /// <summary>
        /// Source describing where to load the modified document from.
        /// </summary>
        public string ModifiedSource
        {
            get { return modifiedSource; }
            set { modifiedSource = value; }
        }
    }

    /// <summary>
    /// Both flags default to false, meaning no newer version is reported unless a sender sets them.
    /// </summary>
    public class NewerVersionsInfo
    {
        bool originalHasNewer;
        bool modifiedHasNewer;

        /// <summary>
        /// True if there are newer versions of the original document.
        /// </summary>
        public bool OriginalHasNewer
        {
            get { return originalHasNewer; }
            set { originalHasNewer = value; }
        }

        /// <summary>
        /// True if there are newer versions of the modified document.
        /// </summary>
        public bool ModifiedHasNewer
        {
            get { return modifiedHasNewer; }
            set { modifiedHasNewer = value; }
        }
    }

    /// <summary>
    /// One version of a document source.
    /// </summary>
    public class DocumentVersionInfo
    {
        string versionId;
        string versionDisplayName;
        bool isCurrent;

        /// <summary>
        /// Identifies the specific version.
        /// </summary>
        public string VersionId
        {
            get { return versionId; }
            set { versionId = value; }
        }

        /// <summary>
        /// Human-readable label to show for this version.
        /// </summary>
        public string VersionDisplayName
        {
            get { return versionDisplayName; }
            set { versionDisplayName = value; }
        }

        /// <summary>
        /// True for the version that is currently open.
        /// </summary>
        public bool IsCurrent
        {
            get { return isCurrent; }
            set { isCurrent = value; }
        }

        /// <summary>
        /// VersionId and VersionDisplayName start empty; IsCurrent defaults to false, so no version
        /// is current until one is marked.
        /// </summary>
        public DocumentVersionInfo()
        {
            versionId = "";
            versionDisplayName = "";
        }
    }

    /// <summary>
    /// Describes one side of a comparison along with its known versions.
    /// </summary>
    public class DocumentSourceInfo
    {
        string displayName;
        string sourceInfo;
        /// <summary>
        /// Versions is left null by the constructor, so code that reads it must handle a missing
        /// list as well as an empty one.
        /// </summary>
        List<DocumentVersionInfo> versions;
        /// <summary>
        /// CurrentVersionId also stays null by default; nothing here checks that it matches a
        /// VersionId in Versions or an entry with IsCurrent set.
        /// </summary>
        string currentVersionId;

        /// <summary>
        /// Document title as shown in a user interface.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        /// <summary>
        /// Source for the current version of the document.
        /// </summary>
        public string SourceInfo
        {
            get { return sourceInfo; }
            set { sourceInfo = value; }
        }

        /// <summary>
        /// Available versions of the document.
        /// </summary>
        public List<DocumentVersionInfo> Versions
        {
            get { return versions; }
            set { versions = value; }
        }

        /// <summary>
        /// VersionId of the version currently open for this source.
        /// </summary>
        public string CurrentVersionId
        {
            get { return currentVersionId; }
            set { currentVersionId = value; }
        }

        /// <summary>
        /// Only DisplayName and SourceInfo get empty defaults; Versions and CurrentVersionId are
        /// left null.
        /// </summary>
        public DocumentSourceInfo()
        {
            displayName = "";
            sourceInfo = "";
        }
    }

    /// <summary>
    /// Holds both sides of a comparison plus a flag for when they are the same file.
    /// </summary>
    public class ComparisonDocumentInfo
    {
        bool isSameFile;
        private DocumentSourceInfo original;
        private DocumentSourceInfo modified;

        public DocumentSourceInfo Original
        {
            get { return original; }
            set { original = value; }
        }

        public DocumentSourceInfo Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        /// <summary>
        /// True when Original and Modified refer to the same file.
        /// </summary>
        public bool IsSameFile
        {
            get { return isSameFile; }
            set { isSameFile = value; }
        }

        /// <summary>
        /// Both sides are created up front, so Original and Modified are never null after
        /// construction unless a setter assigns null.
        /// </summary>
        public ComparisonDocumentInfo()
        {
            original = new DocumentSourceInfo();
            modified = new DocumentSourceInfo();
        }
    }
}
