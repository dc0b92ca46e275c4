using System.Text;
using Lornetec.PDF.Qpdf;

namespace Lornetec.Bind.Conversion;

/// <summary>
/// Text to PDF: a UTF-8 text file read whole and written out as a PDF.
/// </summary>
public static partial class TextPdf
{
    /// <summary>Converts a UTF-8 text file to a PDF.</summary>
    public static void FileToPdf(string input, string output, string workDir,
        CancellationToken ct, ConvertProgress? progress = null)
    {
        string text;
        // A UTF-16 or UTF-32 byte-order mark overrides UTF-8, and any mark is dropped from the
        // text.
        using (var reader = new StreamReader(input, Encoding.UTF8, detectEncodingFromByteOrderMarks: true))
        {
            text = reader.ReadToEnd();
        }

        ToPdf(text, output, workDir, ct, progress);
    }

    /// <summary>Warms the type and codec paths the first real conversion would
    /// otherwise pay for. Touches no worker state.</summary>
    public static void WarmUp()
    {
        // A fresh directory per call, removed even if ToPdf throws.
        var dir = Directory.CreateTempSubdirectory("bind-warmup-").FullName;
        try
        {
            ToPdf("Warm-up", Path.Combine(dir, "warmup.pdf"), dir, CancellationToken.None, null);
        }
        finally
        {
            Directory.Delete(dir, recursive: true);
        }
    }
}
