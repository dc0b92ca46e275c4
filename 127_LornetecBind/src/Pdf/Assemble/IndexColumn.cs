namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Seven index columns, with explicit values so reordering members keeps numbers.
/// </summary>
public enum IndexColumn
{
    Tab = 0,
    Title = 1,
    Date = 2,
    Identifier = 3,
    Pages = 4,
    Note = 5,
    MainPage = 6,
}
