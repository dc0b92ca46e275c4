using Ideal = Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.PDF.Compare.ScrollAlignment;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// The redline entry list annotated with each side's pixel geometry. This is the
/// per-side navigation aid for consumers presenting the two PDFs side by side.
/// <para>
/// The ids are the redline's own, namespaced so they can index into the original
/// (<c>o:</c>) or modified (<c>m:</c>) page tokens independently.
/// </para>
/// </summary>
public sealed record SideBySideChangeList(Ideal.ComparisonData Data, ScrollMap ScrollMap);
