using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Pdf.Verify;
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Runs the verification checks over a range of pages.
/// </summary>
public static class Verifier
{
    public const int ChunkPages = 20;

    static readonly IReadOnlyList<IVerificationCheck> DefaultChecks = new IVerificationCheck[]
    {
        new GlyphsCheck(),
        new TermsCheck(),
        new ImproperCheck(),
        new PathsCheck(),
        new ImagesCheck(),
        new PixelsCheck()
    };

    public static IReadOnlyList<IVerificationCheck> Checks => DefaultChecks;

    /// <summary>
    /// Rotates the original once as the plan says and runs <paramref name="checks"/> over the rotated
    /// copy for <paramref name="pages"/>. Checks that need Pdfium run last.
    /// </summary>
    public static VerificationPart Run(
        VerifyContext context,
        PageRange pages,
        string workDir,
        CancellationToken ct,
        Action<int, int>? progress = null,
        IReadOnlyList<IVerificationCheck>? checks = null)
    {
        checks ??= Checks;
        using PageRotations.RotatedCopy rotated = PageRotations.Of(context.Original, context.Plan, workDir);
        // Checks see the rotated copy as the original, so pages are compared as they should look
        // after the planned rotations.
        VerifyContext judged = context with { Original = rotated.Handle };
        int done = 0;
        // ToList runs every check before the rotated copy is disposed. OrderBy is stable, so
        // checks without Pdfium keep their listed order.
        List<CheckResult> results = checks.OrderBy(c => c.NeedsPdfium).Select(check =>
        {
            CheckResult result = check.Run(judged, pages, ct);
            progress?.Invoke(++done, checks.Count);
            return result;
        }).ToList();
        return new VerificationPart(pages, results);
    }
}
