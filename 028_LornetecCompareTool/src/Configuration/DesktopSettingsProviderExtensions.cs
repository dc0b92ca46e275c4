/*
 * Builds a RunnerConfig from desktop settings. The Word interop instance policy passes straight
 * through, and the Office conversion engine is used whenever the conversion-engine DTO maps to
 * null.
 */
namespace Lornetec.CompareTool.Configuration
{
    using CompareRunner.PDFCompare;
    using Lornetec.Docx.Common;

    public static class DesktopSettingsProviderExtensions
    {
        public static RunnerConfig ToRunnerConfig(this IDesktopSettingsProvider settingsProvider)
        {
            return new RunnerConfig(
                settingsProvider.WordInteropInstancePolicy,
                settingsProvider.DocxToPdfConversionEngineDto.ToDocxToPdfConversionEngine() ?? DocxToPdfConversionEngine.Office);
        }
    }
}
