namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners;

using Lornetec.Xml;

/// <summary>Content to append to the header/footer part of the given kind and reference type in
/// the target section.</summary>
internal sealed record RunnerInsert(
    int TargetSection,
    XName Kind,
    string Type,
    string ContentId);
