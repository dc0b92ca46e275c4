/*
 * Holds one version of a document: its size and kind, timestamps, display and version names, its
 * own locator and its parent's, and whether it is the current version. Every property is a plain
 * get/set and the constructor is empty. Unlike the folder and search-result holders, no list is
 * created here. All reference members start null, Bytes starts at 0 and Kind at its enum zero
 * value.
 */
namespace Lornetec.FileManager
{
    /// <summary>
    /// Details for a document version returned by a file provider.
    /// </summary>
    public class VersionDetails : IVersionDetails
    {
        /// <summary>
        /// Size is held as a double and stored as given. Its default of 0 cannot be told apart from
        /// a real zero-byte version.
        /// </summary>
        public double Bytes
        {
            get => bytes_;
            set => bytes_ = value;
        }
        private double bytes_;
        public EVersionDetailsKind Kind
        {
            get => kind_;
            set => kind_ = value;
        }
        private EVersionDetailsKind kind_;
        public string Created
        {
            get => created_;
            set => created_ = value;
        }
        private string created_;
        public IItemLocator Locator
        {
            get => locator_;
            set => locator_ = value;
        }
        private IItemLocator locator_;
        public string Modified
        {
            get => modified_;
            set => modified_ = value;
        }
        private string modified_;
        public string DisplayName
        {
            get => displayName_;
            set => displayName_ = value;
        }
        private string displayName_;
        /// <summary>
        /// Kept separate from DisplayName; neither value is derived from the other here.
        /// </summary>
        public string VersionDisplayName
        {
            get => versionDisplayName_;
            set => versionDisplayName_ = value;
        }
        private string versionDisplayName_;
        public string Id
        {
            get => id_;
            set => id_ = value;
        }
        private string id_;
        public IItemLocator Parent
        {
            get => parent_;
            set => parent_ = value;
        }
        private IItemLocator parent_;
        public string? CreatedByName
        {
            get => createdByName_;
            set => createdByName_ = value;
        }
        private string? createdByName_;
        public string? ModifiedByName
        {
            get => modifiedByName_;
            set => modifiedByName_ = value;
        }
        private string? modifiedByName_;
        public bool? ModificationRestricted
        {
            get => modificationRestricted_;
            set => modificationRestricted_ = value;
        }
        private bool? modificationRestricted_;
        /// <summary>
        /// Nullable, so null means nothing was assigned, which differs from an explicit false.
        /// </summary>
        public bool? IsCurrent
        {
            get => isCurrent_;
            set => isCurrent_ = value;
        }
        private bool? isCurrent_;
        public VersionDetails()
        {
        }
    }
}
