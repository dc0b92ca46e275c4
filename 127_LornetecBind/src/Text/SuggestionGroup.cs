namespace Lornetec.Bind.Text;

using Lornetec.Bind.Types;

/// <summary>
/// A grouped presentation of suggestions, with user-facing label and category.
/// </summary>
public sealed record SuggestionGroup(
    string Id,
    SuggestionCategory Category,
    string Label,
    IReadOnlyList<Suggestion> Suggestions
)
{
    /// <summary>
    /// Copied from Label at construction; `with { Label = ... }` leaves Name unchanged.
    /// </summary>
    public string Name { get; init; } = Label;
}
