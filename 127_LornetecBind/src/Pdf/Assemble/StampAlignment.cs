namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Horizontal stamp alignment, where Left is the zero default value.
/// </summary>
public enum StampAlignment
{
    Left = 0,
    Center = 1,
    Right = 2,
}
