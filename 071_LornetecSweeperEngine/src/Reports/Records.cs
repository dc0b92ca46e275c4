using System;
using System.Collections.Generic;
using Lornetec.Sweeper.Engine.Policies;
namespace Lornetec.Sweeper.Engine.Reports;

#pragma warning disable SA1649 // File name should match first type name
#pragma warning disable SA1516 // Elements should be separated by blank line

/// <summary>
/// Summary information for a sweeping operation.
/// </summary>
public sealed record FileSummary(
    ResourcePath Resource,
    IReadOnlyCollection<MetadataEntry> Metadata);

/// <summary>
/// Metadata item found while scanning a resource.
/// </summary>
public sealed record ScanItem(
    ResourcePath Resource,
    MetadataEntry Entry);

/// <summary>
/// Metadata item associated with the policy's proposed action.
/// </summary>
public sealed record CleanItem(
    ResourcePath Resource,
    MetadataEntry Entry,
    CleaningAction Action);

/// <summary>
/// Non-fatal issue encountered while sweeping a resource.
/// </summary>
public sealed record IssueItem(
    ResourcePath Resource,
    Issue Issue);
