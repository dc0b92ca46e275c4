namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Inline footnote / endnote reference mark. Atomic for line-breaking.
/// </summary>
public sealed record NoteReferenceModel(
    int Id,
    bool IsEndnote,
    RunProperties Properties) : Inline
{
    /// <summary>
    /// Id and IsEndnote together identify the note, since footnotes and endnotes are numbered
    /// separately.
    /// </summary>
    public int Id { get; init; } = Id;
    public bool IsEndnote { get; init; } = IsEndnote;
    /// <summary>
    /// Properties is required here, unlike the nullable Style on other inlines, because the mark is
    /// drawn as styled text.
    /// </summary>
    public RunProperties Properties { get; init; } = Properties;

    /// <summary>
    /// The 1-based number assigned to this note in reading order, or zero
    /// when not yet resolved.
    /// </summary>
    public int Number { get; init; }

    /// <summary>
    /// Number format of the mark.
    /// </summary>
    public NumberFormat Format { get; init; }

    /// <summary>
    /// True when this inline carries an authored custom mark
    /// (<c>w:customMarkFollows="1"</c>) instead of an automatic number.
    /// </summary>
    public bool CustomMark { get; init; }
}
