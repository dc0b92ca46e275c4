/*
 * Flat immutable records each tie one resource path to a single metadata entry, an entry with its
 * cleaning action, or an issue.
 */
#region


#endregion

namespace Lornetec.Sweeper.Engine.Reports;

public sealed record ScanItem(ResourcePath Resource, MetadataEntry Entry);
public sealed record CleanItem(
    ResourcePath Resource,
    MetadataEntry Entry,
    Lornetec.Sweeper.Engine.Policies.CleaningAction Action
);
public sealed record IssueItem(ResourcePath Resource, Issue Issue);
