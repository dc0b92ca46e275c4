using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Dms;
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool;

/// <summary>
/// Options for starting one comparison. Output type and follow-up action live in Descriptor, so
/// changing them means replacing Descriptor.
/// </summary>
public record ComparisonLaunchSettings(
    CompareSelectorSessionId CompareSelectorSessionId,
    RedlineProfile RedlineProfile,
    CompareDescriptor Descriptor,
    bool SuppressCellRevisionMarkers = false,
    OcrUiOption OcrOption = OcrUiOption.Auto,
    string? RedlineAuthor = null,
    bool HideChanges = false,
    bool BulkCompare = false,
    bool IsBackgroundJob = false,
    bool PreserveWordCommentsInPdfConversion = true,
    bool StripPdfLineNumbers = true,
    WordOpenMode WordOpenMode = WordOpenMode.Reviewing)
{
    public ComparisonOutput OutputType => Descriptor.ComparisonType;
    public ExporterId NextActionId => Descriptor.Action;
    /// <summary>
    /// Each instance gets a fresh Id, but a "with" copy keeps the source Id unless it is set again.
    /// </summary>
    public Utilities.NetStandard.ComparisonId Id { get; init; } = Utilities.NetStandard.ComparisonId.Create();

    /// <summary>
    /// If this comparison has a cached revision we can reuse instead of rerunning the compare. Otherwise <see langword="null" />.
    /// </summary>
    public Utilities.NetStandard.Files.FilePath? PrecomputedRevision { get; init; }

    /// <summary>
    /// Keeps every other option and the same Id, so the result still counts as the same comparison.
    /// </summary>
    public ComparisonLaunchSettings WithOutputType(ComparisonOutput output)
        => this with { Descriptor = Descriptor with { ComparisonType = output } };

    /// <summary>
    /// Copies every option, including PrecomputedRevision, but gives the copy a new Id.
    /// </summary>
    public ComparisonLaunchSettings CloneForNewComparison()
        => this with { Id = Utilities.NetStandard.ComparisonId.Create() };

    /// <summary>
    /// Starts a new selector session and uses ExporterId.None, so no follow-up action is chosen
    /// yet.
    /// </summary>
    public static ComparisonLaunchSettings Default()
        => new(
            CompareSelectorSessionId.Create(),
            new RedlineProfile(),
            new CompareDescriptor(
                ComparisonOutput.Redline,
                ExporterId.None));
}
