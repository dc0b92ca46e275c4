using System.Collections.Generic;

namespace Lornetec.Sweeper.Engine.Reports;

/// <summary>
/// The "access" surface of a report: the unresolved issues discovered while
/// validating access to the resource tree (missing password, unsupported file
/// type, corrupted input, ...).
/// </summary>
public interface IIssuesReport
{
    /// <summary>Issues in discovery order. Empty when the tree validated cleanly.</summary>
    IReadOnlyList<IssueItem> Issues { get; }
}
