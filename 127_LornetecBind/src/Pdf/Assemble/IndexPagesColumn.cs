namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// The pages column shows page numbers or identifiers, with PageNumbers as default.
/// </summary>
public enum IndexPagesColumn
{
    PageNumbers = 0,
    Identifiers = 1,
}
