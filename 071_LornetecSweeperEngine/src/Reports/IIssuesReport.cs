/*
 * Exposes the issues of a report as an indexed, read-only list.
 */
namespace Lornetec.Sweeper.Engine.Reports;

using System.Collections.Generic;

public interface IIssuesReport
{
    IReadOnlyList<IssueItem> Issues { get; }
}
