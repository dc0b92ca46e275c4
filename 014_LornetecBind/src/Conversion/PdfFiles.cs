using Lornetec.PDF.Qpdf;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Bind.Conversion;

/// <summary>
/// PDF file-to-file operations over the document's <see cref="QPdfDoc"/>: the
/// encryption probe and decrypt pass-through, the unlock pass, the page count and the
/// join. qpdf, one library.
/// </summary>
public static class PdfFiles
{
    /// <summary>
    /// Shared by every public method, so qpdf work never overlaps in this process; the Core methods
    /// run only under it.
    /// </summary>
    static readonly Lock GuardPdf = new();

    /// <summary>If the input is PDF-encrypted, writes a decrypted copy and returns
    /// true; otherwise nothing and false.</summary>
    public static bool PassThrough(string input, string output)
    {
        using var locked = GuardPdf.EnterScope();
        return PassThroughCore(input, output);
    }

    static bool PassThroughCore(string input, string output)
    {
        using var doc = OpenPdf(input, password: null);
        // Opened without a password, so a file needing an open password has already thrown
        // needsPassword.
        if (!doc.Trailer.HasKey("/Encrypt"))
        {
            return false;
        }
        doc.Save(output, objectStreams: true, new QpdfSaveEncryption.Decrypt());
        return true;
    }

    /// <summary>
    /// Unlocks a PDF with a known password: loads it with the password, writes a
    /// decrypted copy, and rethrows the library's own exceptions so the caller can
    /// distinguish a wrong password from corrupt input.
    /// </summary>
    public static void Unlock(string input, string password, string output)
    {
        using var locked = GuardPdf.EnterScope();
        using var doc = OpenPdf(input, password);
        doc.Save(output, objectStreams: true, new QpdfSaveEncryption.Decrypt());
    }

    /// <summary>
    /// The page count, without converting. Throws on unreadable
    /// input, as every other operation here does.
    /// </summary>
    public static int PageCount(string input)
    {
        using var locked = GuardPdf.EnterScope();
        return PageCountCore(input);
    }

    static int PageCountCore(string input)
    {
        // A file with a real open password throws the password failure.
        using var doc = OpenPdf(input, password: null);
        return doc.PageCount;
    }

    /// <summary>
    /// Joins the parts, in order, into one PDF; returns each part's page count.
    /// Each part opens on its own.
    /// </summary>
    public static IReadOnlyList<int> Join(IReadOnlyList<string> parts, string output)
    {
        using var locked = GuardPdf.EnterScope();
        return JoinCore(parts, output);
    }

    static IReadOnlyList<int> JoinCore(IReadOnlyList<string> parts, string output)
    {
        var docs = new List<QPdfDoc>(parts.Count);
        try
        {
            using var joined = QPdfDoc.CreateEmpty();
            foreach (var part in parts)
            {
                // Loaded directly rather than through OpenPdf, so a bad part raises qpdf's own
                // exception untranslated and a zero-page part is accepted. An empty list saves a
                // PDF with no pages and returns an empty list.
                var doc = QPdfDoc.Load(part, null, null);
                docs.Add(doc);
                joined.AppendPagesFrom(doc, null);
            }
            joined.Save(output, objectStreams: true, new QpdfSaveEncryption.Decrypt());
            return docs.Select(static d => d.PageCount).ToList();
        }
        finally
        {
            // Parts are disposed only after Save, including those loaded before a part that
            // failed.
            foreach (var doc in docs)
            {
                doc.Dispose();
            }
        }
    }

    /// <summary>
    /// Opens a PDF, translating qpdf's own exceptions into the
    /// <see cref="ConvertException"/> vocabulary every caller already consumes.
    /// </summary>
    static QPdfDoc OpenPdf(string input, string? password = null)
    {
        QPdfDoc doc;
        try
        {
            doc = QPdfDoc.Load(input, password, null);
        }
        catch (QPdfPasswordException ex)
        {
            throw new ConvertException("needsPassword", "the PDF has an open password", ex);
        }
        catch (QPdfUnsupportedException ex)
        {
            throw new ConvertException("unsupported", ex.Message, ex);
        }
        catch (Exception ex) when (ex is QPdfException or InvalidOperationException)
        {
            throw new ConvertException("corrupt", ex.Message, ex);
        }
        if (doc.PageCount > 0)
        {
            return doc;
        }
        // A PDF of zero pages is not a usable input.
        doc.Dispose();
        throw new ConvertException("corrupt", "the PDF has no pages", null);
    }
}
