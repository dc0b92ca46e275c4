/*
 * Immutable records pair a resource path with its metadata entries, or with entries each tied to a
 * cleaning action; IsEmbeddedFile is false when omitted.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Lornetec.Sweeper.Engine.Reports;

public sealed record FileSummary(
    ResourcePath Resource,
    IReadOnlyCollection<MetadataEntry> Metadata,
    bool IsEmbeddedFile = false
);

public sealed record FileCleanSummary(
    ResourcePath Resource,
    IReadOnlyCollection<CleanedEntry> Entries,
    bool IsEmbeddedFile = false
);

public sealed record CleanedEntry(MetadataEntry Entry, Lornetec.Sweeper.Engine.Policies.CleaningAction Action);
