namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Three renderings for struck-out index entries, with LineThrough as the default.
/// </summary>
public enum IndexStruckOut
{
    LineThrough = 0,
    Note = 1,
    Dim = 2,
}
