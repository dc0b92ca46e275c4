using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Exporters.Preparation;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.AllTabs;

/// <summary>
/// A comparison tab considered for an All Tabs export: its title, completed result (or none while
/// still comparing / not a comparison tab), the results' output (when there are results), and
/// whether it can be processed right now.
/// </summary>
public sealed record TabExportCandidate(
    string                              Title,
    IComparisonResult?                  Result,
    ComparisonOutput?                   Output,
    FileExtension?                      RedlineExtension,
    TabExportExclusion                  Exclusion)
{
    /// <summary>
    /// Only candidates with no exclusion count as exportable, and GroupExportable keeps only these.
    /// </summary>
    public bool IsExportable => Exclusion == TabExportExclusion.None;
}

/// <summary>
/// Tabs that can be processed in a single export run, grouped by their results' output: the one output
/// they share, the exportable tabs themselves, and the distinct redline extensions among them.
/// Groups are ordered in first-occurrence order.
/// </summary>
public sealed record AllTabsExportGroup(
    ComparisonOutput           Output,
    IReadOnlyList<TabExportCandidate> Tabs,
    IReadOnlyCollection<FileExtension> RedlineExtensions);

/// <summary>
/// Maps open comparison tabs to the candidates an All Tabs export considers, and applies the rule
/// engine to each: which tabs can be processed, which were excluded and why.
/// </summary>
public static class AllTabsExportCandidates
{
    /// <summary>
    /// Builds the export candidates for all open tabs: each one's title, result (or
    /// none while still comparing / not a comparison tab), output (when there are results), and
    /// export eligibility.
    /// </summary>
    public static IReadOnlyList<TabExportCandidate> From(IEnumerable<TabItemModel> tabs)
        => tabs.Select(tab =>
            {
                // Tabs without a comparison get a null result, output and redline extension, so
                // Classify sees a null result for them.
                var comparison = tab.Comparison;
                var result     = comparison?.Result;
                return new TabExportCandidate(
                    tab.Header,
                    result,
                    comparison?.Context.OutputType,
                    comparison?.Context.AsComparisonContext().RedlineOutputExtension(),
                    Classify(result, tab.Kind));
            })
           .ToList();

    /// <summary>
    /// Groups the exportable candidates by output, in first-occurrence order, collecting each
    /// group's distinct redline extensions.
    /// Unexportable candidates (<see cref="TabExportCandidate.Exclusion"/> is not "none") are
    /// left out entirely — no group.
    /// </summary>
    public static IReadOnlyList<AllTabsExportGroup> GroupExportable(IEnumerable<TabExportCandidate> candidates)
        => candidates.Where(c => c.IsExportable)
                     .GroupBy(c => c.Output!.Value)
                     .Select(g => new AllTabsExportGroup(
                                      g.Key,
                                      g.ToList(),
                                      g.Where(c => c.RedlineExtension.HasValue)
                                       .Select(c => c.RedlineExtension!.Value)
                                       .Distinct()
                                       .ToList()))
                     .ToList();

    /// <summary>
    /// Classifies a tab's comparison result (nullable: out-of-context tab types and
    /// results not yet completed have no result): missing result while the comparison was
    /// still running → <see cref="TabExportExclusion.StillComparing"/>, otherwise
    /// <see cref="TabExportExclusion.NotAComparison"/>; a result whose output the export flow
    /// can't prepare for → <see cref="TabExportExclusion.UnsupportedOutput"/>; otherwise
    /// <see cref="TabExportExclusion.None"/> (exportable).
    /// </summary>
    public static TabExportExclusion Classify(IComparisonResult? result, TabKind kind)
        => result is null
            ? kind == TabKind.Comparing
                ? TabExportExclusion.StillComparing
                : TabExportExclusion.NotAComparison
            : ExportTargetsPreparer.CanPrepare(result)
                ? TabExportExclusion.None
                : TabExportExclusion.UnsupportedOutput;
}
