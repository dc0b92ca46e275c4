namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Six date styles for the index, numbered zero through five.
/// </summary>
public enum IndexDateFormat
{
    LongForm = 0,
    Numeric = 1,
    Dotted = 2,
    Iso = 3,
    UsLong = 4,
    UsNumeric = 5,
}
