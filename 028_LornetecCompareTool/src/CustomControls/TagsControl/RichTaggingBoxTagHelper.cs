/*
 * Maps the tag enum to three string forms: the spaced display name used in chips and presets, its
 * reverse lookup, and a camel-case short id. Presets supplies ready-made patterns in the
 * square-bracket form that RichTaggingBox.ApplyPreset parses. TranslateV1PatternToV2 uses
 * ToUserFriendlyString and ToShortId together to rewrite three bracket styles around a display
 * name into "{shortId}". Both methods need a case for every enum value, because code that walks
 * all values, this translator and the editor's constructor, throws on a missing one.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.CompareTool.CustomControls.TagsControl;

public static class RichTaggingBoxTagHelper
{
    public const string Date = "date";
    public const string Time = "time";
    /// <summary>
    /// Inside this class the simple name DateTime means this string constant, not System.DateTime.
    /// </summary>
    public const string DateTime = "date and time";
    public const string OriginalDocumentName = "original document name";
    public const string OriginalDocumentDisplayName = "original document display name";
    public const string OriginalDocumentFileType = "original document file type";
    public const string OriginalDocumentVersion = "original document version";
    public const string OriginalDocumentId = "original document id";
    public const string ModifiedDocumentName = "modified document name";
    public const string ModifiedDocumentDisplayName = "modified document display name";
    public const string ModifiedDocumentFileType = "modified document file type";
    public const string ModifiedDocumentVersion = "modified document version";
    public const string ModifiedDocumentId = "modified document id";
    public const string OutputType = "output type";

    /// <summary>
    /// The first entry of Presets; each bracketed span becomes a chip when the pattern is loaded
    /// into the editor.
    /// </summary>
    public static string DefaultOutputFormat => "[original document display name] - [modified document display name]";

    /// <summary>
    /// A new list is built on each access, so callers may change what they get without affecting
    /// later calls.
    /// </summary>
    public static IEnumerable<string> Presets =>
        new List<string>
        {
            DefaultOutputFormat,
            "[original document version][original document name] vs [modified document version][modified document name] [output type]",
            "[original document name] vs [modified document name] - [output type]",
            "[original document version] vs [modified document version] [output type]",
            "[original document version] vs [modified document version] [modified document name] [output type]",
            "COMPARISON #[original document id]v[original document version] [original document name] - #[modified document id]v[modified document version] [modified document name]",
            "[date and time] - [output type]",
        };

    /// <summary>
    /// Gives the spaced name shown in chips and the suggestion list, and throws for a value with no
    /// case.
    /// </summary>
    public static string ToUserFriendlyString(this RichTaggingBoxTag tag) =>
        tag switch
        {
            RichTaggingBoxTag.Date => Date,
            RichTaggingBoxTag.DateAndTime => DateTime,
            RichTaggingBoxTag.OutputType => OutputType,
            RichTaggingBoxTag.OriginalDocumentName => OriginalDocumentName,
            RichTaggingBoxTag.OriginalDocumentVersion => OriginalDocumentVersion,
            RichTaggingBoxTag.OriginalDocumentId => OriginalDocumentId,
            RichTaggingBoxTag.OriginalDisplayName => OriginalDocumentDisplayName,
            RichTaggingBoxTag.OriginalDocumentFileType => OriginalDocumentFileType,
            RichTaggingBoxTag.ModifiedDocumentName => ModifiedDocumentName,
            RichTaggingBoxTag.ModifiedDocumentVersion => ModifiedDocumentVersion,
            RichTaggingBoxTag.ModifiedDocumentId => ModifiedDocumentId,
            RichTaggingBoxTag.ModifiedDisplayName => ModifiedDocumentDisplayName,
            RichTaggingBoxTag.ModifiedDocumentFileType => ModifiedDocumentFileType,
            RichTaggingBoxTag.Time => Time,
            _ => throw new ArgumentOutOfRangeException(nameof(tag), tag, null),
        };

    /// <summary>
    /// Reverse of ToUserFriendlyString by exact, case-sensitive match, so "Date" or a name with
    /// extra spaces throws ArgumentException.
    /// </summary>
    public static RichTaggingBoxTag FromUserFriendlyString(string str) =>
        str switch
        {
            Date => RichTaggingBoxTag.Date,
            Time => RichTaggingBoxTag.Time,
            DateTime => RichTaggingBoxTag.DateAndTime,
            OriginalDocumentName => RichTaggingBoxTag.OriginalDocumentName,
            OriginalDocumentVersion => RichTaggingBoxTag.OriginalDocumentVersion,
            OriginalDocumentId => RichTaggingBoxTag.OriginalDocumentId,
            ModifiedDocumentName => RichTaggingBoxTag.ModifiedDocumentName,
            ModifiedDocumentVersion => RichTaggingBoxTag.ModifiedDocumentVersion,
            ModifiedDocumentId => RichTaggingBoxTag.ModifiedDocumentId,
            OutputType => RichTaggingBoxTag.OutputType,
            OriginalDocumentDisplayName => RichTaggingBoxTag.OriginalDisplayName,
            ModifiedDocumentDisplayName => RichTaggingBoxTag.ModifiedDisplayName,
            OriginalDocumentFileType => RichTaggingBoxTag.OriginalDocumentFileType,
            ModifiedDocumentFileType => RichTaggingBoxTag.ModifiedDocumentFileType,
            _ => throw new ArgumentException("Unknown user friendly string: " + str, nameof(str)),
        };

    /// <summary>
    /// Date and Time reuse their display-name constants, so their short ids are "date" and "time";
    /// the other values get camel-case ids.
    /// </summary>
    public static string ToShortId(this RichTaggingBoxTag tag) =>
        tag switch
        {
            RichTaggingBoxTag.Date => Date,
            RichTaggingBoxTag.Time => Time,
            RichTaggingBoxTag.DateAndTime => "dateAndTime",
            RichTaggingBoxTag.OriginalDisplayName => "originalDisplayName",
            RichTaggingBoxTag.OriginalDocumentName => "originalName",
            RichTaggingBoxTag.OriginalDocumentVersion => "originalVersion",
            RichTaggingBoxTag.OriginalDocumentId => "originalId",
            RichTaggingBoxTag.OriginalDocumentFileType => "originalFileType",
            RichTaggingBoxTag.ModifiedDisplayName => "modifiedDisplayName",
            RichTaggingBoxTag.ModifiedDocumentName => "modifiedName",
            RichTaggingBoxTag.ModifiedDocumentVersion => "modifiedVersion",
            RichTaggingBoxTag.ModifiedDocumentId => "modifiedId",
            RichTaggingBoxTag.ModifiedDocumentFileType => "modifiedFileType",
            RichTaggingBoxTag.OutputType => "outputType",
            _ => throw new ArgumentOutOfRangeException(nameof(tag), tag, null),
        };

    /// <summary>
    /// Converts a V1-formatted pattern (where tags are wrapped in brackets [tag name], {{tag name}} or {tag name})
    /// to V2 format (where tags are wrapped in curly brackets {tagId}).
    /// </summary>
    /// <param name="v1Pattern">A V1-formatted pattern such as "[original document name]" or "{{original document name}}".</param>
    /// <returns>The pattern in V2 format, such as "{originalName}".</returns>
    public static string TranslateV1PatternToV2(string v1Pattern)
    {
        // Null and empty input are returned unchanged.
        if (string.IsNullOrEmpty(v1Pattern))
        {
            return v1Pattern;
        }

        string result = v1Pattern;

        // Replace each V1 tag (bracketed user-friendly name) with the V2 format {shortId}
        foreach (RichTaggingBoxTag tag in Enum.GetValues<RichTaggingBoxTag>())
        {
            // Each pass handles one tag in all three bracket styles; bracketed names never contain
            // one another, so "[date]" cannot match inside "[date and time]".
            var userFriendlyName = tag.ToUserFriendlyString();
            var v2Tag = $"{{{tag.ToShortId()}}}";

            // Replace is ordinal and case-sensitive, so a bracketed name in other casing, or one
            // that names no tag, is left as it is.
            result = result.Replace($"[{userFriendlyName}]", v2Tag);
            // The double-brace form must be replaced before the single-brace one; otherwise
            // "{{output type}}" would become "{{outputType}}" instead of "{outputType}".
            result = result.Replace($"{{{{{userFriendlyName}}}}}", v2Tag);
            // For example, "{original document name}" becomes "{originalName}".
            result = result.Replace($"{{{userFriendlyName}}}", v2Tag);
        }

        // For example, "[date] - {{output type}}" gives "{date} - {outputType}".
        return result;
    }
}
