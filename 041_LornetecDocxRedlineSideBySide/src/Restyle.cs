using Lornetec.ComparisonData.Converters.Ideal;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// A formatting-only change between two hint-aligned runs.
/// </summary>
/// <param name="Key">
/// A stable key for grouping; not an identifier.
/// </param>
/// <param name="Deltas">
/// The changed properties, in the shared vocabulary.
/// </param>
internal sealed record Restyle(string Key, IReadOnlyList<StyleDelta> Deltas);
