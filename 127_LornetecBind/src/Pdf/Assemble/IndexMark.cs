namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Index entry marks, where None is zero and so the default value.
/// </summary>
public enum IndexMark
{
    None = 0,
    Struck = 1,
    Withdrawn = 2,
}
