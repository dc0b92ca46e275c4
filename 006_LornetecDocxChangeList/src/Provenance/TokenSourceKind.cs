namespace Lornetec.Docx.ChangeList.Provenance;

/// <summary>
/// What a visible token in the assembled side maps back to in its source document.
/// </summary>
public enum TokenSourceKind
{
    /// <summary>Maps 1:1 to a range of <c>w:t</c> characters or an embedded image in the run.</summary>
    Run,

    /// <summary>A <c>w:p</c> pilcrow used when a paragraph is deleted or inserted as a whole.</summary>
    ParagraphMark,

    /// <summary>Auto-numbering glyph placed by Word.</summary>
    Numbering,
}
