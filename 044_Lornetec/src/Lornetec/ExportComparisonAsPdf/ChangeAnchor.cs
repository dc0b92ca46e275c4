using JetBrains.Annotations;
using Lornetec.PDF.Common.Exports;

namespace Lornetec.ExportComparisonAsPdf;

/// <summary>
/// Represents a change position by its rendered page index and the top offset within that page.
/// </summary>
/// <param name="ChangeIndex">The unique index of the change.</param>
/// <param name="PageIndex">The index of the page where the change appears.</param>
/// <param name="Top">The top position (Y-coordinate) of the change on the page.</param>
/// <param name="ExportKind">The kind of change.</param>
/// <param name="Text">The text content of the change.</param>
[PublicAPI]
public sealed record ChangeAnchor(
    int ChangeIndex,
    int PageIndex,
    double Top,
    ExportHighlightKind ExportKind,
    string Text
);
