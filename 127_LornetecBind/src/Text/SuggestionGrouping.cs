namespace Lornetec.Bind.Text;

/// <summary>
/// A grouped presentation of suggestions, with hidden matches separated.
/// </summary>
public sealed record SuggestionGrouping(
    IReadOnlyList<SuggestionGroup> Groups,
    IReadOnlyList<string> Hidden
);
