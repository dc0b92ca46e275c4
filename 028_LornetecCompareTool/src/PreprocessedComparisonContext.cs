/*
 * Holds the two files of a comparison, each as a compare file and its input file, together with
 * the launch settings, and works out once which author name redline output should carry. Most
 * properties read straight through to Settings, so changing the settings means building a new
 * context with WithSettings, which reruns the constructor and so recomputes the author.
 * AsComparisonContext reduces the context to the two inputs and the settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.Culture;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool;

public record PreprocessedComparisonContext: IComparisonContext
{
    public PreprocessedComparisonContext(
        ICompareFile left,
        IInputFile leftInput,
        ICompareFile right,
        IInputFile rightInput,
        ComparisonLaunchSettings settings
    )
    {
        Left = left;
        LeftInput = leftInput;
        Right = right;
        RightInput = rightInput;
        Settings = settings;
        // Must stay after the assignments above, because GetRedlineAuthor reads Settings through
        // OutputType and RedlineProfile and reads the metadata of Right.
        RedlineAuthor = GetRedlineAuthor(settings.RedlineAuthor);

    }

    public PreprocessedComparisonContext WithSettings(ComparisonLaunchSettings settings)
    {
        return new PreprocessedComparisonContext(Left, LeftInput, Right, RightInput, settings);
    }


    public ComparisonContext AsComparisonContext()
    {
        return new ComparisonContext(LeftInput, RightInput, Settings);
    }

    private string? GetRedlineAuthor(string? settingsAuthor)
    {
        // A non-empty author in the settings wins over any profile default; an empty string counts
        // as no author.
        if (string.IsNullOrEmpty(settingsAuthor) == false)
        {
            return settingsAuthor;
        }

        // When OutputType holds its default value, no author is derived and the result is null.
        if (OutputType != default)
        {
            switch (RedlineProfile.DefaultAuthorOption)
            {
                case RedlineDefaultAuthorOptions.Custom:
                    return RedlineProfile.DefaultAuthorCustomOptionValue;
                case RedlineDefaultAuthorOptions.DocumentAuthor:
                    return GetMetadataOrFallback(MetadataKey.Author);
                case RedlineDefaultAuthorOptions.LastModified:
                    return GetMetadataOrFallback(MetadataKey.LastAuthor);
                default:
                    return null;
            }
        }

        return null;
    }

    private string GetMetadataOrFallback(MetadataKey key)
    {
        // Author names come from the right-hand file's metadata; a missing, empty or blank value
        // becomes the localized unknown-author text.
        var metadata = Right.Metadata.ValueOrDefault(key);

        return string.IsNullOrWhiteSpace(metadata) ? Culture.CompareSelector.UnknownAuthor : metadata;
    }

    public ComparisonId Id => Settings.Id;
    public ICompareFile Left { get; init; }
    public IInputFile LeftInput { get; init; }
    public ICompareFile Right { get; init; }
    public IInputFile RightInput { get; init; }
    public CompareSelectorSessionId? CompareSelectorSessionId => Settings.CompareSelectorSessionId;
    public ComparisonOutput OutputType => Settings.OutputType;
    public OcrUiOption OcrOption => Settings.OcrOption;
    public string? RedlineAuthor { get; }
    public ComparisonLaunchSettings Settings { get; init; }
    public RedlineProfile RedlineProfile => Settings.RedlineProfile;
    public string? WordTrackChangesOutputFilePath { get; set; }
}
