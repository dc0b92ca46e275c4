using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using UglyToad.PdfPig;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf;

/// <summary>
/// The read-only half of a <see cref="IStep"/>: a step whose scan reads the document
/// through PdfPig instead of walking QPdf objects.
/// </summary>
internal interface IPdfPigScanStep
{
    /// <summary>
    /// PdfPig is used only for reading, so this scan cannot alter the document.
    /// </summary>
    void Scan(Config config, PdfDocument doc, FileScanBuilder report);
}

// Cleaners all for modular actions against the document, in the
// order stated here.
internal interface IStep
{
    /// <summary>
    /// The dispatcher is passed in so a step can hand embedded documents to the matching cleaner.
    /// </summary>
    void Scan(IDispatchingCleaner cleaner, Config config, Lornetec.PDF.Qpdf.QPdfDoc doc, FileScanBuilder report);

    /// <summary>
    /// Removes its content from <paramref name="doc"/>.
    /// </summary>
    void Clean(IDispatchingCleaner cleaner, Config config, Lornetec.PDF.Qpdf.QPdfDoc doc, FileCleaningBuilder report);
}
