using System.Text;

namespace Lornetec.Utilities.NetStandard.Logging;

/// <summary>
/// Prepares values that come from outside (request parameters, file names, tokens) for a log
/// line. Control characters are replaced so that a value cannot break a log line or forge a new
/// one, and access tokens are cut to a short prefix so that a log never holds a usable token.
/// </summary>
public static class LogSanitizer
{
    private const string None = "<none>";
    private const int VisibleTokenPrefix = 4;

    /// <summary>A file name as it may appear in a log line.</summary>
    public static string LogFileName(string? fileName) =>
        fileName is null ? None : ReplaceControlCharacters(fileName);

    /// <summary>A file path as it may appear in a log line.</summary>
    public static string LogFilePath(string? filePath) =>
        filePath is null ? None : ReplaceControlCharacters(filePath);

    /// <summary>Same as <see cref="LogFilePath"/>, for use as an extension or method group.</summary>
    public static string SanitizeFilePath(this string? filePath) => LogFilePath(filePath);

    /// <summary>
    /// Keeps the first four characters of a token, enough to tell tokens apart in a log, and
    /// masks the rest. Tokens of four characters or fewer are masked whole.
    /// </summary>
    public static string SanitizeToken(string? token)
    {
        if (string.IsNullOrEmpty(token))
            return None;

        if (token.Length <= VisibleTokenPrefix)
            return "***";

        return ReplaceControlCharacters(token.Substring(0, VisibleTokenPrefix)) + "***";
    }

    private static string ReplaceControlCharacters(string value)
    {
        StringBuilder? builder = null;
        for (var i = 0; i < value.Length; i++)
        {
            if (!char.IsControl(value[i]))
                continue;

            builder ??= new StringBuilder(value);
            builder[i] = '_';
        }

        return builder?.ToString() ?? value;
    }
}
