/*
 * Holds the data a provider reports for one folder: its locator, names, timestamps, restriction
 * flags, search settings, paging token and the locators of its children. Every property is a plain
 * get/set over a backing field, and nothing is computed or checked. The constructor only creates
 * an empty Children list, so on a new instance Children is non-null. Every other reference or
 * nullable member starts null, and the enum Kind starts at its zero value.
 */
using System.Collections.Generic;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Details for a folder or container hosted by a file provider.
    /// </summary>
    public class FolderDetails : IFolderDetails
    {
        /// <summary>
        /// Nullable, so null stays distinct from an explicit false and a consumer can tell an unset
        /// value from a real answer.
        /// </summary>
        public bool? ContentModificationRestricted
        {
            get => contentModificationRestricted_;
            set => contentModificationRestricted_ = value;
        }
        private bool? contentModificationRestricted_;
        /// <summary>
        /// Holds only locators, not child details. Assigning null here replaces the empty list the
        /// constructor created.
        /// </summary>
        public List<IItemLocator> Children
        {
            get => children_;
            set => children_ = value;
        }
        private List<IItemLocator> children_;
        public EFolderDetailsKind Kind
        {
            get => kind_;
            set => kind_ = value;
        }
        private EFolderDetailsKind kind_;
        /// <summary>
        /// Created and Modified are stored exactly as assigned, with no date parsing or format
        /// check.
        /// </summary>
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
        public string Id
        {
            get => id_;
            set => id_ = value;
        }
        private string id_;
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
        public EFolderDetailsSubKind? SubKind
        {
            get => subKind_;
            set => subKind_ = value;
        }
        private EFolderDetailsSubKind? subKind_;
        public string? SearchMessage
        {
            get => searchMessage_;
            set => searchMessage_ = value;
        }
        private string? searchMessage_;
        public EFolderDetailsSearchMode? SearchMode
        {
            get => searchMode_;
            set => searchMode_ = value;
        }
        private EFolderDetailsSearchMode? searchMode_;
        public bool? IsLocallySynced
        {
            get => isLocallySynced_;
            set => isLocallySynced_ = value;
        }
        private bool? isLocallySynced_;
        /// <summary>
        /// Kept as an opaque string; this class neither creates nor interprets the token.
        /// </summary>
        public string? NextPageToken
        {
            get => nextPageToken_;
            set => nextPageToken_ = value;
        }
        private string? nextPageToken_;
        public List<object>? ChildrenPreview
        {
            get => childrenPreview_;
            set => childrenPreview_ = value;
        }
        private List<object>? childrenPreview_;
        /// <summary>
        /// Children is the only member initialized, so children can be added without a null check
        /// unless a caller later assigns null.
        /// </summary>
        public FolderDetails()
        {
            Children = new List<IItemLocator>();
        }
    }
}
