namespace Lornetec.CompareTool.CompareSelector.RecentDocuments;

/// <summary>
/// The selector panel a recent-files pick was made from.
/// </summary>
public enum RecentFilesDialogSource
{
    Single,
    BulkPairs,
    OneToMany,
    Timeline,
}
