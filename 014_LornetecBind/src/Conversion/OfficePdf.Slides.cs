using Lornetec.Aspose.Slides;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Bind.Conversion;

public static partial class OfficePdf
{
    /// <summary>
    /// A presentation to PDF. Speaker notes with text or any comments are reported as "markupShown".
    /// Aspose.Slides reports saving progress in percent; cancellation is checked at each report.
    /// </summary>
    private static IReadOnlyList<string> SlidesToPdf(
        string input,
        string output,
        string? password,
        ConvertProgress progress,
        CancellationToken ct
    )
    {
        _slides.Activate();

        using var presentation = Guard(
            () => PresentationLoader.ThreadSafeLoad(
                new FilePath(input),
                new global::Aspose.Slides.LoadOptions { Password = password })
        );

        var notes = new List<string>();
        if (HasMarkup(presentation))
            notes.Add("markupShown");

        presentation.Save(
            output,
            global::Aspose.Slides.Export.SaveFormat.Pdf,
            new global::Aspose.Slides.Export.PdfOptions
            {
                ProgressCallback = new CancelOnProgress(percent => progress.At(percent / 100), ct),
            }
        );
        return notes;
    }
}
