/*
 * Adds requested rotations to a page's existing /Rotate, kept within 0 to 359. Apply edits a
 * loaded document in place; Of applies it to a fresh load of a stored PDF and saves the result as
 * a copy in the work directory. RotatedCopy carries the handle to read from and deletes that copy
 * when disposed.
 */
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Writes the plan's rotations as the page's /Rotate.
/// </summary>
public static class PageRotations
{
    public static void Apply(QPdfDoc doc, PageOpsPlan ops)
    {
        foreach (var (pageNumber, degrees) in ops.Rotations)
        {
            // Negative multiples of 90 also pass. Rotations applied before a bad entry stay in the
            // document when this throws.
            if (pageNumber < 1 || pageNumber > doc.PageCount || degrees % 90 != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(ops),
                    $"rotate {degrees} on page {pageNumber} of {doc.PageCount}");
            }

            QPdfPage page = doc.GetPage(pageNumber - 1);
            // The second modulo fixes negative sums, since C# % keeps the dividend's sign: 90 +
            // -270 = -180, -180 % 360 = -180, +360 = 180, 180 % 360 = 180.
            page.GetHandle().ReplaceKey("/Rotate",
                doc.CreateInteger(((page.Rotate + degrees) % 360 + 360) % 360));
        }
    }

    /// <summary>
    /// When no rotations are asked for, the original handle is returned and
    /// nothing is copied.
    /// </summary>
    public static RotatedCopy Of(PdfHandle original, RedactionPlan plan, string workDir)
    {
        if (plan.PageOps.Rotations.Count == 0)
        {
            return new RotatedCopy(original, null);
        }

        using var doc = QPdfDoc.Load(new MemoryStream(StoredFile.ReadAllBytes(original.Path), writable: false));
        Apply(doc, plan.PageOps);

        var file = Path.Combine(workDir, "rotated.pdf");
        // File.Create overwrites any earlier rotated.pdf in the work directory.
        using (var stream = File.Create(file))
        {
            doc.Save(stream, linearize: true);
        }

        var handle = original with { Path = file };
        return new RotatedCopy(handle, file);
    }

    public sealed class RotatedCopy(PdfHandle handle, string? copy) : IDisposable
    {
        public PdfHandle Handle { get; } = handle;

        public void Dispose()
        {
            if (copy is not null)
            {
                File.Delete(copy);
            }
        }
    }
}
