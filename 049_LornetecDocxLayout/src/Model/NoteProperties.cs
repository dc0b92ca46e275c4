namespace Lornetec.Docx.Layout.Model;

/// <summary>Document-level note formatting (w:footnotePr/w:endnotePr).</summary>
public sealed record NoteProperties
{
    /// <summary>
    /// Defaults to the enum's zero value because no initializer is set; the same holds for
    /// NumberFormat and Restart.
    /// </summary>
    public NotePosition Position { get; init; }
    public NumberFormat NumberFormat { get; init; }

    /// <summary>Starting note number.</summary>
    public int NumberStart { get; init; } = 1;

    /// <summary>
    /// Controls when numbering returns to NumberStart.
    /// </summary>
    public NoteRestart Restart { get; init; }

    /// <summary>Shared default instance.</summary>
    public static NoteProperties Default { get; } = new();
}
