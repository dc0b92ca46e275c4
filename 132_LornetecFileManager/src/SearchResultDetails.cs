/*
 * Holds one search result: the query that produced it, the matched item's locator, names and
 * timestamps, an optional parent locator, and child locators with a paging token. All properties
 * are plain get/set pairs with no logic. The constructor only creates an empty Children list, so
 * Query, Locator and the other reference members stay null until a caller assigns them.
 */
using System.Collections.Generic;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Details for a search result item returned by a file provider.
    /// </summary>
    public class SearchResultDetails : ISearchResultDetails
    {
        /// <summary>
        /// Kind is a value-type enum, so a new instance holds the enum's zero value rather than
        /// null.
        /// </summary>
        public ESearchResultDetailsKind Kind
        {
            get => kind_;
            set => kind_ = value;
        }
        private ESearchResultDetailsKind kind_;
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
        /// <summary>
        /// Nullable, unlike the Parent of VersionDetails, so a result can exist with no containing
        /// location set.
        /// </summary>
        public IItemLocator? Parent
        {
            get => parent_;
            set => parent_ = value;
        }
        private IItemLocator? parent_;
        public string Query
        {
            get => query_;
            set => query_ = value;
        }
        private string query_;
        public List<IItemLocator> Children
        {
            get => children_;
            set => children_ = value;
        }
        private List<IItemLocator> children_;
        /// <summary>
        /// Opaque continuation value stored as given; this class neither issues nor consumes it.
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
        /// Only Children is initialized, so results can be added straight away; assigning null to
        /// it removes that guarantee.
        /// </summary>
        public SearchResultDetails()
        {
            Children = new List<IItemLocator>();
        }
    }
}
