namespace Lornetec.Bind.Pdf;

/// <summary>The kind of a content-stream operand. Numbered explicitly so the kind checks are stable.</summary>
internal enum OperandKind
{
    /// <summary>Number.</summary>
    Number = 0,
    /// <summary>PDF name.</summary>
    Name = 1,
    /// <summary>PDF string.</summary>
    String = 2,
    /// <summary>Array.</summary>
    Array = 3,
    /// <summary>Dictionary.</summary>
    Dict = 4,
    /// <summary>Operator keyword.</summary>
    Keyword = 5,
}

/// <summary>
/// A kind of PDF structure a scrub removed.
/// </summary>
public enum RemovedKind
{
    /// <summary>Text operators.</summary>
    Text,
    /// <summary>Image data.</summary>
    Image,
    /// <summary>Vector paths.</summary>
    Path,
    /// <summary>Annotations.</summary>
    Annotation,
    /// <summary>AcroForm field values.</summary>
    FormField,
    /// <summary>Bookmarks.</summary>
    Outline,
    /// <summary>Catalog <c>Names.Dests</c> tree entries.</summary>
    NamedDestination,
    /// <summary>Catalog page-label tree.</summary>
    PageLabel,
    /// <summary>Catalog <c>Metadata</c> XMP stream.</summary>
    Metadata,
    /// <summary>JavaScript name entries and <c>/OpenAction</c>.</summary>
    JavaScript,
    /// <summary>Embedded file attachments.</summary>
    EmbeddedFile,
    /// <summary>Optional-content marked-content scopes.</summary>
    OffLayer,
    /// <summary>Structure-element <c>/Alt</c> attributes.</summary>
    AlternateText,
    /// <summary>Per-page thumbnail streams.</summary>
    Thumbnail,
    /// <summary>Private <c>/PieceInfo</c> dictionaries.</summary>
    PieceInfo,
    /// <summary>AcroForm XFA sub-stream.</summary>
    Xfa,
}
