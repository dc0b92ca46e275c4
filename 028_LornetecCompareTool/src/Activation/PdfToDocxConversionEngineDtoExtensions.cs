using Lornetec.Docx.Common;

namespace Lornetec.CompareTool.Activation;

/// <summary>
/// Turns the configured (request) PDF-to-DOCX engine into the engine that runs.
/// </summary>
public static class PdfToDocxConversionEngineDtoExtensions
{
    /// <summary>
    /// Default and Internal both name the internal converter, which is Apryse.
    /// </summary>
    public static PdfToDocxConversionEngine ToPdfToDocxConversionEngine(this PdfToDocxConversionEngineDto engine) =>
        engine switch
        {
            PdfToDocxConversionEngineDto.Office => PdfToDocxConversionEngine.Office,
            PdfToDocxConversionEngineDto.Apryse
                or PdfToDocxConversionEngineDto.Default
                or PdfToDocxConversionEngineDto.Internal => PdfToDocxConversionEngine.Apryse,
            _ => throw new System.ArgumentOutOfRangeException(nameof(engine), engine, null),
        };
}
