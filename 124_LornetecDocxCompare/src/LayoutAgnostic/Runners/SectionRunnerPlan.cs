namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners;

using Lornetec.Xml;

/// <summary>The references one output section should carry. <paramref name="DefaultRanges"/>
/// partitions the section's body, one sectPr per range, each with its default references.
/// <paramref name="FirstParts"/> go onto the first range when <paramref name="TitlePg"/> is set;
/// <paramref name="EvenParts"/> go onto the governing sectPr.</summary>
internal sealed record SectionRunnerPlan(
    int Section,
    bool TitlePg,
    IReadOnlyList<PlannedRange> DefaultRanges,
    IReadOnlyDictionary<XName, string> FirstParts,
    IReadOnlyDictionary<XName, string> EvenParts);
