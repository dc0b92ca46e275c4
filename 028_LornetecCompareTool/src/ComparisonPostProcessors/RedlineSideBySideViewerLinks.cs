namespace Lornetec.CompareTool.ComparisonPostProcessors;

/// <summary>
/// Links to the various files as accessed via WebHost.
/// </summary>
/// <param name="OriginalPdf">Link to the Original PDF.</param>
/// <param name="ModifiedPdf">Link to the Modified PDF.</param>
/// <param name="ScrollMap">Link to the scrollmap.</param>
/// <param name="Data">Link to the changelist data.</param>
public sealed record RedlineSideBySideViewerLinks(string OriginalPdf, string ModifiedPdf, string ScrollMap, string Data);
