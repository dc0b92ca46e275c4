using Lornetec.FileManager;

namespace Lornetec.Dms.SharePoint.FileManager;

public partial class SharePointFileProvider
{
    /// <summary>
    /// A section listing being filled: the path its entries extend, and the entry locators and
    /// previews collected so far.
    /// </summary>
    private struct FolderSectionState
    {
        public FolderSectionState(List<string> names, List<IItemLocator> locators, List<object> values)
        {
            Names = names;
            Locators = locators;
            Values = values;
        }

        public List<string> Names { get; }
        public List<IItemLocator> Locators { get; }
        public List<object> Values { get; }
    }

    /// <summary>A child listing being filled: the entry locators and previews collected so far.</summary>
    private struct ChildFolderState
    {
        public ChildFolderState(List<IItemLocator> locators, List<object> values)
        {
            Locators = locators;
            Values = values;
        }

        public List<IItemLocator> Locators { get; }
        public List<object> Values { get; }
    }

    /// <summary>
    /// Adds one read-only entry under <paramref name="path"/>: its locator to
    /// <paramref name="children"/> and its preview to <paramref name="childrenPreview"/>.
    /// </summary>
    private static void AddFolderEntry(string segment, string displayName, EFolderDetailsSubKind subKind, List<string> path, List<IItemLocator> children, List<object> childrenPreview)
    {
        var state = new FolderSectionState(path, children, childrenPreview);
        AddFolderEntry(segment, displayName, subKind, ref state);
    }
}
