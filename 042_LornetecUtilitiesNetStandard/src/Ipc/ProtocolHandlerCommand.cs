using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Lornetec.Utilities.NetStandard.Ipc;

/// <summary>
/// Reads the command line registered for a protocol or context-menu handler, for example
/// <c>"C:\Program Files\Lornetec\Lornetec.exe" "%1"</c>.
/// </summary>
public static class ProtocolHandlerCommand
{
    /// <summary>
    /// Extracts the executable path: the quoted first token, or for an unquoted command the text
    /// up to the first space. Fails for a null or blank command or an unterminated quote.
    /// </summary>
    public static bool TryParseExecutablePath(string? command, [NotNullWhen(true)] out string? executablePath)
    {
        executablePath = null;
        if (string.IsNullOrWhiteSpace(command))
            return false;

        var trimmed = command.Trim();
        if (trimmed[0] == '"')
        {
            var closingQuote = trimmed.IndexOf('"', 1);
            if (closingQuote < 0)
                return false;
            executablePath = trimmed.Substring(1, closingQuote - 1);
        }
        else
        {
            var space = trimmed.IndexOf(' ');
            executablePath = space < 0 ? trimmed : trimmed.Substring(0, space);
        }

        if (executablePath.Length == 0)
        {
            executablePath = null;
            return false;
        }

        return true;
    }

    /// <summary>
    /// True when the command names an executable that does not exist (after expanding
    /// environment variables). A command that cannot be parsed is not reported as missing.
    /// </summary>
    public static bool IsExecutableMissing(string? command) =>
        TryParseExecutablePath(command, out var executablePath) &&
        !File.Exists(Environment.ExpandEnvironmentVariables(executablePath));
}
