namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Used as keys in dictionary object containing metadata for documents
/// </summary>
[System.Serializable]
public enum MetadataKey
{
    /// <summary>
    /// Metadata containing the document's author
    /// </summary>
    Author,

    /// <summary>
    /// Metadata containing the file's size
    /// </summary>
    FileSize,

    /// <summary>
    /// Metadata containing the file's extension (docx, doc, htm etc.)
    /// </summary>
    FileExtension,

    /// <summary>
    /// Metadata containing the document's last author
    /// </summary>
    LastAuthor,

    /// <summary>
    /// Metadata containing the document's word count
    /// </summary>
    NumberOfWords,

    /// <summary>
    /// Metadata containing whether the documents are (or appear to be) legacy documents
    /// </summary>
    IsLegacyDocument,

    /// <summary>
    /// Metadata containing the document's title
    /// </summary>
    Title,

    /// <summary>
    /// Metadata containing the DateTime that the document was last modified
    /// </summary>
    LastModified,

    /// <summary>
    /// Metadata containing the DateTime that the document was created
    /// </summary>
    Created,

    /// <summary>
    /// Metadata containing the number of pages in the document
    /// </summary>
    PageCount,

    /// <summary>
    /// No member has an explicit value, so each number follows declaration order and IsLikelyImage
    /// is 10. Since the enum is serializable, add new keys only at the end; inserting or reordering
    /// members changes the meaning of any stored number.
    /// </summary>
    IsLikelyImage,

    /// <summary>
    /// Metadata containing the page count of the original document (before conversion)
    /// </summary>
    OriginalDocumentPageCount,

    /// <summary>
    /// Metadata containing whether the document's page size requires OCR of the whole document
    /// </summary>
    RequireOcrDueToPageSize
}
