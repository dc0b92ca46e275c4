/*
 * Parses descriptor strings of the form "Type:Exporter(File1, File2)" into an immutable record and
 * writes them back out. Parse checks the pieces in order: the colon, the text before any
 * parenthesis, the two enum names, then the optional file list. Each failed check logs a warning
 * and returns null instead of throwing. When a descriptor is built without Parse, its file list is
 * a single Default entry.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Collections;
using log4net;

namespace Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

public record CompareDescriptor(
    ComparisonOutput ComparisonType = default,
    ExporterId Action = default)
{
    private static readonly ILog log = LogManager.GetLogger(typeof(CompareDescriptor));

    /// <summary>
    /// This initializer gives records built through the positional constructor a one-item Default
    /// list. The init accessor lets Parse replace it.
    /// </summary>
    private readonly ImmutableValueList<CompareFileType> files =
        new[] { CompareFileType.Default }.AsImmutableValueList();

    public ImmutableValueList<CompareFileType> Files
    {
        get => files;
        init => files = value;
    }

    public static CompareDescriptor? Parse(string? str)
    {
        if (string.IsNullOrWhiteSpace(str))
        {
            log.Warn("Input string is null or whitespace.");
            return null;
        }

        var firstColonIndex = str.IndexOf(':');
        if (firstColonIndex == -1)
        {
            log.Warn("No colon found in the string.");
            return null;
        }

        var searchStartIndex = firstColonIndex + 1;

        // The search starts after the first colon, so a parenthesis is only treated as the file
        // list if it comes after the colon.
        var openParenthError = str.IndexOf('(', searchStartIndex);
        var hasParentheses = openParenthError != -1;
        var face =
            hasParentheses ? str[..openParenthError] : str;
        // There must be exactly two pieces. "Type:Exporter:Extra" and "Type" both fail this check,
        // although the earlier colon check already rejects "Type".
        var parts = face.Split(':');

        if (parts.Length != 2)
        {
            log.Warn("Input string format is incorrect.");
            return null;
        }

        // The type is parsed as the Dto enum, ignoring case, and then converted to
        // ComparisonOutput.
        if (!Enum.TryParse(parts[0], true, out ComparisonOutputDto comparisonTypePart))
        {
            log.Warn($"Failed to parse '{parts[0]}' as ComparisonOutput.");
            return null;
        }

        var comparisonType = comparisonTypePart.ToComparisonOutput();

        if (!Enum.TryParse(parts[1], true, out ExporterId action))
        {
            log.Warn($"Failed to parse '{parts[1]}' as ExporterId.");
            return null;
        }

        var files = new List<CompareFileType>();

        if (!hasParentheses)
        {
            files.Add(CompareFileType.Default);
        }
        else
        {
            var closeParenthError = str.IndexOf(')', openParenthError);
            if (closeParenthError == -1)
            {
                log.Warn("Parentheses are not balanced.");
                return null;
            }

            // For "A:B( X , Y )" this yields " X , Y ". Each argument is trimmed before parsing,
            // and any text after ')' is ignored.
            var functionContent = str.Substring(openParenthError + 1, closeParenthError - openParenthError - 1);
            var resultParts = functionContent.Split(',');

            files = [];
            foreach (var arg in resultParts)
            {
                // File names that fail to parse are skipped, not rejected. "()" or all-invalid
                // arguments therefore produce an empty file list rather than null.
                if (Enum.TryParse(arg.Trim(), true, out CompareFileType parsedArg))
                {
                    files.Add(parsedArg);
                }
                else
                {
                    log.Warn($"Failed to parse '{arg.Trim()}' as QuickCompareFileType.");
                }
            }
        }

        return new CompareDescriptor
        {
            ComparisonType = comparisonType,
            Action = action,
            Files = files.AsImmutableValueList()
        };
    }

    public string Serialize()
    {
        // Parentheses are always written, even for a single Default entry, e.g.
        // "Type:Exporter(Default)".
        var filesPart = $"({string.Join(',', Files)})";
        return $"{ComparisonType}:{Action}{filesPart}";
    }
}
