using Lornetec.CompareTool.SettingsUi;
using Lornetec.Utilities.NetStandard;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Text;
using Newtonsoft.Json;
using QuickCompareSettings = Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.BackgroundWorker.Models;

/// <summary>
/// Launch params for a directional single-pair compare, optionally with a selector target
/// and optional inline document selections.
/// </summary>
public record ComparisonPairLauncherParams(
    string OlderResourceIdentifier,
    string? NewerResourceIdentifier,
    QuickCompareSettings.CompareAction? QuickCompareAction = null,
    bool HideChanges = false,
    string? ProfileName = null,
    ComparisonId? ComparisonId = null,
    string? OlderPassword = null,
    string? NewerPassword = null,
    string? OlderSelectionJson = null,
    string? NewerSelectionJson = null,
    SelectorTarget Target = SelectorTarget.Default
) : IComparisonLauncherParams
{
    /// <summary>
    /// True when only one side is provided.
    /// </summary>
    public bool IsSingleSided => (OlderResourceIdentifier is not null) ^ (NewerResourceIdentifier is not null);

    /// <summary>
    /// True when both sides are provided.
    /// </summary>
    public bool HasBothSides => OlderResourceIdentifier is not null && NewerResourceIdentifier is not null;

    /// <summary>
    /// Formats these params for logging, for sensitive content redaction.
    /// </summary>
    public string ForLog()
        => LinkRedaction.ForLog((this with
        {
            OlderPassword = OlderPassword is null ? null : "REDACTED",
            NewerPassword = NewerPassword is null ? null : "REDACTED"
        }).ToJson());

    /// <summary>
    /// ToString also goes through ForLog. Interpolating these params into log text shows "REDACTED"
    /// in place of any set password, while a null password stays null. The record itself keeps the
    /// real passwords, because ForLog redacts only a copy made with "with".
    /// </summary>
    public override string ToString() => ForLog();
}
