/*
 * Builds export file names for a comparison from a configurable tag pattern. Each public Resolve
 * method chooses a label, an extension and an optional " - label" suffix, then hands them to the
 * private Resolve. Resolve reads the pattern through the shared static reader delegate. When there
 * is no pattern and both inputs share a display name, it reuses the right input's display name.
 * Otherwise it fills a template with tag values taken from both inputs and the clock. When a path
 * limit is given, the name is fitted to it by shortening the name-like tags, or failing that by
 * cutting the name and adding "...".
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls.TagsControl;
using Lornetec.Culture;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool;

public static class ExportFileNameExtensions
{
    /// <summary>
    /// The delegate is static, so replacing it changes the pattern source for every caller until
    /// ResetOutputFilenamePatternReader restores the registry read.
    /// </summary>
    internal static Func<string> OutputFilenamePatternReader { get; set; }
        = () => FrontendConfigurationRegistry.OutputFilenamePatternGlobal.Value;

    internal static void ResetOutputFilenamePatternReader()
    {
        OutputFilenamePatternReader = () => FrontendConfigurationRegistry.OutputFilenamePatternGlobal.Value;
    }

    /// <summary>
    /// With addSuffix, Resolve either puts the label into the template's OutputType tag or appends
    /// " - label" after the template, depending on whether that tag is present.
    /// </summary>
    public static FileName ResolveSbsOutputFileName(
        this IComparisonContext context, int? pathLimit = null, bool addSuffix = false)
    {
        return context.Resolve(
            Export.OutputLabel_SideBySide, FileExtension.Pdf,
            pathLimit, addSuffix ? $" - {Export.OutputLabel_SideBySide}" : null);
    }

    public static FileName ResolveTrackChangesOutputFileName(
        this IComparisonContext context, int? pathLimit = null, bool addSuffix = false)
    {
        return context.Resolve(
            Export.OutputLabel_TrackedChanges, FileExtension.Docx,
            pathLimit, addSuffix ? $" - {Export.OutputLabel_TrackedChanges}" : null);
    }

    /// <summary>
    /// No suffix is passed, so the OutputType tag receives the Redline label as is.
    /// </summary>
    public static FileName ResolveRedlineOutputFileName(this IComparisonContext context, int? pathLimit = null)
    {
        return context.Resolve(Shared.Redline, FileExtension.Pdf, pathLimit);
    }

    public static FileName ResolveRedlineDocxOutputFileName(this IComparisonContext context, int? pathLimit = null)
    {
        return context.Resolve(Shared.Redline, FileExtension.Docx, pathLimit);
    }

    public static FileName ResolveRedlineExcelOutputFileName(this IComparisonContext context, int? pathLimit = null)
    {
        return context.Resolve(Shared.Redline, FileExtension.Xlsx, pathLimit);
    }

    public static FileName ResolveRedlinePowerPointOutputFileName(this IComparisonContext context, int? pathLimit = null)
    {
        return context.Resolve(Shared.Redline, FileExtension.Pptx, pathLimit);
    }

    public static FileName ResolveChangedPagesOutputFileName(
        this IComparisonContext context, int? pathLimit = null, bool addSuffix = false)
    {
        return context.Resolve(
            Export.OutputLabel_ChangedPagesOnly, FileExtension.Pdf,
            pathLimit, addSuffix ? $" - {Export.OutputLabel_ChangedPagesOnly}" : null);
    }

    public static FileName ResolveDeparturesTableFileName(
        this IComparisonContext context, int? pathLimit = null, bool addSuffix = false)
    {
        return context.Resolve(
            Export.OutputLabel_DeparturesTable, FileExtension.Docx,
            pathLimit, addSuffix ? $" - {Export.OutputLabel_DeparturesTable}" : null);
    }

    public static FileName ResolveChangesReportFileName(
        this IComparisonContext context, int? pathLimit = null, bool addSuffix = false)
    {
        return context.Resolve(
            Export.OutputLabel_ChangesReport, FileExtension.Docx,
            pathLimit, addSuffix ? $" - {Export.OutputLabel_ChangesReport}" : null);
    }

    private static FileName Resolve(
        this IComparisonContext context,
        string outputType,
        FileExtension resultExtension,
        int? pathLimit,
        string? suffix = null)
    {
        // The limit becomes a budget for the name body only: the approximate temp directory length
        // and the extension are subtracted first.
        var pathLength = pathLimit.HasValue
            ? GetAdjustedPathLimit(pathLimit.Value, resultExtension)
            : (int?)null;
        var pattern = OutputFilenamePatternReader();

        // Only a null or empty pattern takes this shortcut. A whitespace-only pattern skips it but
        // still gets PatternDefault below.
        if (string.IsNullOrEmpty(pattern) && AreDisplayNamesEqualIgnoringDirectories(
                context.LeftInput, context.RightInput))
        {
            var fileNameWithoutPath =
                context.RightInput.DisplayFileName.WithSuffix(suffix ?? string.Empty).WithExtension(resultExtension);
            return pathLength.HasValue
                ? fileNameWithoutPath.TrimToLength(pathLength.Value)
                : fileNameWithoutPath;
        }

        // Non-blank patterns are converted from the V1 to the V2 tag syntax before substitution.
        var template = string.IsNullOrWhiteSpace(pattern)
            ? PatternDefault
            : RichTaggingBoxTagHelper.TranslateV1PatternToV2(pattern);

        string outputTypeForTags;
        string suffixTag;

        if (string.IsNullOrEmpty(suffix))
        {
            outputTypeForTags = outputType;
            suffixTag = string.Empty;
        }
        else
        {
            var outputTypeTag = $"{{{RichTaggingBoxTagHelper.ToShortId(RichTaggingBoxTag.OutputType)}}}";
            if (template.Contains(outputTypeTag))
            {
                // Leading spaces and dashes are stripped, so " - Label" becomes "Label", which is
                // then shown where the template's OutputType tag sits.
                outputTypeForTags = suffix.TrimStart(' ', '-').Trim();
                suffixTag = string.Empty;
            }
            else
            {
                outputTypeForTags = string.Empty;
                // If there is no OutputType tag, the suffix text is appended literally after the
                // template, and the OutputType tag is left empty.
                suffixTag = suffix;
            }
        }

        var patternWithSuffix = template + suffixTag;
        var tags = GetTagDictionary(outputTypeForTags, context.LeftInput, context.RightInput);
        return FileName.Create(GetFileNameFromPattern(patternWithSuffix, tags, pathLength), resultExtension);
    }

    /// <summary>
    /// This compares the DisplayFileName values with their type's equality operator.
    /// </summary>
    private static bool AreDisplayNamesEqualIgnoringDirectories(IInputFile a, IInputFile b)
    {
        return a.DisplayFileName == b.DisplayFileName;
    }

    /// <summary>
    /// DateTime.Now is read separately for each of the three time tags. Slashes and colons are
    /// replaced because they are not allowed in Windows file names. DateAndTime is a four-digit
    /// year, month and day, then a space, then hours and minutes.
    /// </summary>
    internal static Dictionary<RichTaggingBoxTag, string> GetTagDictionary(
        string outputType,
        IInputFile leftInputFile,
        IInputFile rightInputFile)
    {
        var left = GetDocumentInfoTagDictionary(leftInputFile);
        var right = GetDocumentInfoTagDictionary(rightInputFile);

        return new Dictionary<RichTaggingBoxTag, string> {
            [RichTaggingBoxTag.OriginalDisplayName] = left.DisplayName,
            [RichTaggingBoxTag.OriginalDocumentId] = left.DocumentId,
            [RichTaggingBoxTag.OriginalDocumentName] = left.DocumentName,
            [RichTaggingBoxTag.OriginalDocumentFileType] = left.DocumentFileType,
            [RichTaggingBoxTag.OriginalDocumentVersion] = left.DocumentVersion,
            [RichTaggingBoxTag.ModifiedDisplayName] = right.DisplayName,
            [RichTaggingBoxTag.ModifiedDocumentId] = right.DocumentId,
            [RichTaggingBoxTag.ModifiedDocumentName] = right.DocumentName,
            [RichTaggingBoxTag.ModifiedDocumentFileType] = right.DocumentFileType,
            [RichTaggingBoxTag.ModifiedDocumentVersion] = right.DocumentVersion,
            [RichTaggingBoxTag.OutputType] = outputType,
            [RichTaggingBoxTag.Date] = DateTime.Now.ToShortDateString().Replace('/', '-'),
            [RichTaggingBoxTag.DateAndTime] = DateTime.Now.ToString("yyyyMMdd HHmm", CultureInfo.CurrentCulture),
            [RichTaggingBoxTag.Time] = DateTime.Now.ToShortTimeString().Replace(':', ' '),
        };
    }

    /// <summary>
    /// DocumentName is the original file name without its extension, and the file type comes from
    /// the extension's ToRepr. Non-DMS inputs keep an empty id and version. DMS inputs get their
    /// DocumentId and a version prefixed with "V", so version 3 becomes "V3", while a null version
    /// stays empty.
    /// </summary>
    private static InputDocumentTags GetDocumentInfoTagDictionary(IInputFile inputFile)
    {
        var displayName = inputFile.DisplayFileName.ToString();
        var dictionary = new InputDocumentTags(
            displayName,
            string.Empty,
            inputFile.OriginalFileName.WithoutExt,
            inputFile.OriginalFileName.Extension.ToRepr(),
            string.Empty);

        return inputFile is IDmsInputFile dmsInputFile
            ? dictionary with {
                DocumentId = dmsInputFile.DocumentId,
                DocumentVersion = dmsInputFile.Version == null ? string.Empty : "V" + dmsInputFile.Version,
            }
            : dictionary;
    }

    private static string GetFileNameFromPattern(
        string pattern,
        Dictionary<RichTaggingBoxTag, string> tags,
        int? pathLength)
    {
        var result = GetFileNameFromPattern(pattern, tags);
        if (!pathLength.HasValue)
        {
            return result;
        }

        // A zero or negative budget can arise when the temp directory and extension use up the
        // whole limit.
        if (pathLength <= 0)
        {
            throw new InvalidOperationException($"path limit is too small, {pathLength.Value}");
        }

        if (result.Length <= pathLength.Value)
        {
            return result;
        }

        // For budgets of five characters or fewer, the name is simply cut with no ellipsis.
        if (pathLength <= 5)
        {
            return result[..pathLength.Value];
        }

        var surplus = result.Length - pathLength.Value;
        var trimmedTags = TrimWordy(tags, pattern, surplus);
        var trimmedResult = GetFileNameFromPattern(pattern, trimmedTags);
        // Example: with a budget of 20 and a result of 30 characters, the surplus is 10. If the
        // re-rendered name is still 20 characters or longer, the output is the first 17 characters
        // plus "...", which is exactly 20.
        return trimmedResult.Length >= pathLength ? $"{result[..(pathLength.Value - 3)]}..." : trimmedResult;
    }

    /// <summary>
    /// Example: a limit of 200, an approximate directory length of 60 and an extension with three
    /// characters of text give 200 - 60 - 4 = 136.
    /// </summary>
    private static int GetAdjustedPathLimit(int pathLimit, FileExtension ext)
    {
        var fileExtLength = ext.ToString().Length + 1; // +1 for the leading ".", e.g. ".pdf"
        var appxTempDirLength = TempFileFactory.Default.GetApproxDirectoryLength();
        return pathLimit - appxTempDirLength - fileExtLength;
    }

    private static Dictionary<RichTaggingBoxTag, string> TrimWordy(
        Dictionary<RichTaggingBoxTag, string> tags, string template, int surplus)
    {
        // The trimming works on a copy, so the caller's dictionary is not changed.
        var result = tags.Copy();
        var wordyTags = GetTagsInTemplate(template).Where(tag =>
            tag.IsAnyOf(
                RichTaggingBoxTag.ModifiedDisplayName,
                RichTaggingBoxTag.ModifiedDocumentName,
                RichTaggingBoxTag.OriginalDocumentName,
                RichTaggingBoxTag.OriginalDisplayName)).ToList();

        if (!wordyTags.Any())
        {
            return result;
        }

        // This is (surplus / count) + 1 with integer division. For example, a surplus of 10 over 3
        // tags gives 4 each, which removes 12 characters, at least as many as the surplus.
        var surplusPerTag = surplus / wordyTags.Count + 1;
        foreach (var wordyTag in wordyTags)
        {
            // Each value is wrapped as a FileName so TrimLengthBy can shorten it, and only the
            // part without an extension is stored back.
            var wordyTagFileName = FileName.Create(result[wordyTag]).TrimLengthBy(surplusPerTag);
            result[wordyTag] = wordyTagFileName.WithoutExt;
        }

        return result;
    }

    private static IEnumerable<RichTaggingBoxTag> GetTagsInTemplate(string template)
    {
        // A tag counts as present if its short id appears anywhere in the template, braces or not.
        return Enum.GetValues<RichTaggingBoxTag>().Cast<RichTaggingBoxTag>().Where(tag =>
            template.Contains(RichTaggingBoxTagHelper.ToShortId(tag)));
    }

    private static string GetFileNameFromPattern(string pattern, Dictionary<RichTaggingBoxTag, string> tags)
    {
        // Each tag in the dictionary replaces every braced occurrence of its short id. Braced ids
        // with no dictionary entry stay in the text unchanged.
        foreach (var (tag, value) in tags)
        {
            var tagString = $"{{{RichTaggingBoxTagHelper.ToShortId(tag)}}}";

            if (pattern.Contains(tagString))
            {
                pattern = pattern.Replace(tagString, value);
            }
        }

        return RemoveExtraWhitespaces(pattern);
    }

    internal static string RemoveExtraWhitespaces(this string input)
    {
        // This trims the ends and collapses each run of whitespace into one space, so a blank tag
        // in "a {x} vs b" still yields "a vs b".
        return Regex.Replace(input.Trim(), @"\s+", " ");
    }

    /// <summary>
    /// The default template is the original document name, " vs ", and then the modified document
    /// name.
    /// </summary>
    private static readonly string PatternDefault
        = $"{{{RichTaggingBoxTagHelper.ToShortId(RichTaggingBoxTag.OriginalDocumentName)}}}"
          + $" vs {{{RichTaggingBoxTagHelper.ToShortId(RichTaggingBoxTag.ModifiedDocumentName)}}}";

    /// <summary>
    /// This is a record so GetDocumentInfoTagDictionary can override the id and version with a with
    /// expression.
    /// </summary>
    private record InputDocumentTags(
        string DisplayName,
        string DocumentId,
        string DocumentName,
        string DocumentFileType,
        string DocumentVersion);
}
