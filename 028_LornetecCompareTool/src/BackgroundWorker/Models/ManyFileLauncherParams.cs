/*
 * Carries the inputs for comparing several documents at once and counts how many identifiers name
 * real content. Create copies the identifiers into an immutable list and sets PreMatchedPairs to
 * false. CountNonEmpty relies on IsEmptyResourceDescriptor to recognise placeholder identifiers.
 * ForLog serializes the record to JSON, leaving out PrefetchedVersions, and passes the result
 * through link redaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Text;
using Lornetec.Dms.InputFile;
using Lornetec.Json;
using Newtonsoft.Json;
using QuickCompareSettings = Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.BackgroundWorker.Models;

/// <summary>
/// Launch parameters for a many-file compare of N documents.
/// </summary>
public record ManyFileLauncherParams(
    ImmutableList<string> ResourceIdentifiers,
    QuickCompareSettings.CompareAction QuickCompareAction,
    bool HideChanges = false,
    bool PromptVersionSelection = false,
    bool PreMatchedPairs = false,
    ComparisonLayout? Layout = null,
    [property: JsonIgnore] IList<IInputFile>? PrefetchedVersions = null)
    : IComparisonLauncherParams
{
    public static ManyFileLauncherParams Create(
        IEnumerable<string> resourceIdentifiers,
        QuickCompareSettings.CompareAction quickCompareAction,
        bool hideChanges = false,
        bool promptVersionSelection = false,
        ComparisonLayout? layout = null,
        IList<IInputFile>? prefetchedVersions = null)
    {
        // PreMatchedPairs is passed as false here, so only the constructor can set it to true.
        return new ManyFileLauncherParams(
            resourceIdentifiers.Select(r => r).AsImmutableList(),
            quickCompareAction,
            hideChanges,
            promptVersionSelection,
            false,
            layout,
            prefetchedVersions);
    }

    /// <summary>
    /// The number of non-empty resource identifiers.
    /// </summary>
    public int NonEmptyCount => CountNonEmpty(ResourceIdentifiers);

    public static int CountNonEmpty(IEnumerable<string> resourceIdentifiers)
    {
        // Null entries count as empty and are skipped before the descriptor check runs.
        return resourceIdentifiers.Count(id => id is not null && !IsEmptyResourceDescriptor(id));
    }

    private static readonly Regex _emptyResourceDescriptorRegex = new(@"\{[A-Za-z]+:\d+\}", RegexOptions.Compiled);

    public static bool IsEmptyResourceDescriptor(string id)
    {
        var colonIndex = id.IndexOf(':');

        // An id with no colon is never empty. Otherwise only the text after the first colon is
        // checked: "x:{a:1}:{b:2}" leaves ":" once the tokens are removed, so it is empty, "x:abc"
        // leaves "abc" and is not, and "x:" leaves nothing and counts as empty.
        return colonIndex >= 0 && _emptyResourceDescriptorRegex.Replace(id[(colonIndex + 1)..], "").All(c => c == ':');
    }

    /// <summary>
    /// Formats these params for logging, for sensitive content redaction.
    /// </summary>
    public string ForLog() => LinkRedaction.ForLog(Lornetec.Json.JsonExtensions.ToJson(this));

    /// <summary>
    /// Logging or interpolating the record therefore yields the redacted JSON form.
    /// </summary>
    public override string ToString() => ForLog();
}
