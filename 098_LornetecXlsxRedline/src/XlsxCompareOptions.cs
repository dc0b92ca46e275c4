using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Xlsx.Redline;

public record XlsxCompareOptions
{
    /// <summary>
    /// Defaults to a fresh settings instance, so callers that set only the change-list flag or the
    /// output path still get settings.
    /// </summary>
    public ExcelRedlineSettings RedlineSettings { get; init; } = new ExcelRedlineSettings();

    /// <summary>
    /// Whether to generate a change list.
    /// </summary>
    public bool GenerateChangeList { get; init; }

    /// <summary>
    /// The path to use for the output file.
    /// </summary>
    public FilePath? OutputPath { get; init; }
}
