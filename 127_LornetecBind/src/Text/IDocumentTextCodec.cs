using System.IO;

namespace Lornetec.Bind.Text;

/// <summary>
/// Writes DocumentText to a Stream and reads DocumentText back through the same codec.
/// </summary>
public interface IDocumentTextCodec
{
    void Write(DocumentText text, Stream stream);
    DocumentText Read(Stream stream);
}
