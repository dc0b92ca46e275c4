namespace Lornetec.Office.OpenDocuments;

/// <summary>
///     Indicates the Microsoft Office application to use with the interop.
/// </summary>
public enum OfficeHost
{
    /// <summary>Uses the Microsoft Word interop.</summary>
    Word,

    /// <summary>Uses the Microsoft Excel interop.</summary>
    Excel,

    /// <summary>Uses the Microsoft PowerPoint interop.</summary>
    PowerPoint
}
