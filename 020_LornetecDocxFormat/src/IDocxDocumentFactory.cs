/*
 * Opens a document by file name; editable by default, options optional.
 */
namespace Lornetec.Docx.Format;

internal interface IDocxDocumentFactory
{
    DocxDocument Open(string filename, bool isEditable = true, DocxOpenOptions? options = null);
}
