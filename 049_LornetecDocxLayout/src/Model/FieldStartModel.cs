namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Records the start boundary of a Word-native field. The field display value is carried by ordinary run tokens between this boundary and
/// <see cref="FieldEndModel"/>. <paramref name="Properties"/> belongs to the start marker run, not to the evaluated result inside the field span.
/// </summary>
public sealed record FieldStartModel(FieldKind Kind, string Instruction, RunProperties? Properties) : Inline
{
    /// <summary>
    /// Formatting of the field's instruction text, kept apart from the start marker's own run
    /// properties; null when no separate instruction formatting was recorded.
    /// </summary>
    public RunProperties? InstructionProperties { get; init; }

    /// <summary>
    /// Result formatting to use when the field is re-evaluated: instruction formatting wins, and
    /// the start marker's properties are the fallback, so this is null only when both are null.
    /// </summary>
    public RunProperties? UpdatedResultProperties => InstructionProperties ?? Properties;
}

/// <summary>Records the end boundary of a Word-native field span.</summary>
public sealed record FieldEndModel : Inline;
