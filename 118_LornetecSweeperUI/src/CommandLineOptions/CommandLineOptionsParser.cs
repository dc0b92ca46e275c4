using System;
using System.Linq;
using Lornetec.Utilities.NetStandard;
using log4net;

namespace Lornetec.Sweeper.UI.CommandLineOptions;

/// <summary>
///     Parses command-line arguments into <see cref="ICommandLineOptions" />.
/// </summary>
public static class CommandLineOptionsParser
{
    /// <summary>
    /// The logger is typed to this class through reflection, so it stays correct if the class is
    /// renamed or moved.
    /// </summary>
    private static readonly ILog _logger =
        LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    public static ParseResult Parse(string[] args)
    {
        if (args.Length == 0)
            return new ParseResult(new EmptyOptions(), null);

        // The flag and its value are stripped first, so no later check can read the path as a file
        // to open or as the operand of another flag.
        var settingsOverridePath = ExtractSettingsOverride(ref args);
        // Checks run in priority order, so the first match wins: "--help --restart" yields
        // HelpRequested and the restart flag is dropped.
        var options = ParseOptions(args);

        // --settings-override only for this app instance: noop-warn where it has no effect
        // rather than letting a caller assume their flag was honoured.
        if (settingsOverridePath != null && options is not (ZaldeRexDesktopOptions or IpcMessageOptions or EmptyOptions))
            _logger.Warn($"--settings-override '{settingsOverridePath}' was parsed but will not apply to this code path ({options.GetType().Name}).");

        return new ParseResult(options, settingsOverridePath);
    }

    // The parsing proper; --settings-override is stripped by Parse.
    private static ICommandLineOptions ParseOptions(string[] args)
    {
        // This can be true even when Parse saw arguments, because "--settings-override x.json"
        // alone leaves nothing after extraction.
        if (args.Length == 0)
            return new EmptyOptions();

        if (args.Contains("--help"))
            return new HelpRequested();

        if (args.Contains("--version"))
            return new VersionRequested();

        // The cache reset is checked before installer hooks and restart, so "--wipe-cef-cache
        // --restart" only wipes the cache.
        if (TryParseCefCacheReset(args, out var cefResetOptions))
            return cefResetOptions;

        // This throws ArgumentException when the scope value is missing or is not user/system, and
        // the exception escapes Parse to the caller.
        if (TryParseComponentInitialization(args, out var componentOptions)) return componentOptions;

        // Only the first argument is examined, and only the prefix is compared, so anything after
        // "silent" is ignored.
        if (args[0].StartsWith("zalderex://silent", StringComparison.OrdinalIgnoreCase))
            return new ZaldeRexDesktopOptions { SilentStartUp = true };

        var restart = args.Contains("--restart");
        var remoteDebuggingPort = ParseIntArgument(args, "--remoteDebuggingPort");
        // "--admin" is accepted as a short alias. Either spelling switches the mode.
        var appMode = args.Contains("--admin-profile-editor") || args.Contains("--admin") ? AppMode.AdminProfileEditor : AppMode.Normal;

        // This path is taken only when one of these flags is set. A zero or negative port counts
        // as unset.
        if (restart || remoteDebuggingPort > 0 || appMode == AppMode.AdminProfileEditor)
            return new ZaldeRexDesktopOptions
            {
                Restart = restart,
                RemoteDebuggingPort = remoteDebuggingPort,
                AppMode = appMode
            };

        // Velopack hooks are checked after the desktop flags, so a hook run that also carries
        // --restart is treated as a desktop launch.
        if (TryParseVelopackOptions(args, out var veloOptions))
            return veloOptions;

        // All arguments travel as one string joined by ';'. A receiver that splits on ';' cannot
        // tell that separator apart from a ';' inside a path.
        var ipcMessage = string.Join(";", args);

        // A protocol link is matched against the joined string, but the path test uses only the
        // first argument. Example: ["C:\a.docx", "x"] is forwarded as "C:\a.docx;x".
        if (ipcMessage.StartsWith("zalderex://", StringComparison.OrdinalIgnoreCase) ||
            IsFilesystemPath(args[0]))
            return new IpcMessageOptions { IpcMessage = ipcMessage };

        return new UnknownOptions();
    }

    // --settings-override <file-path> — applies run-only setting overrides for this app instance.
    // Extracted before the rest of the parsing so it composes with every command (including file
    // opens), not just one code path. Returns null if the flag is not present.
    private static string? ExtractSettingsOverride(ref string[] args)
    {
        // When the flag is absent, args is left untouched and the original array is used from here
        // on.
        if (!CommandLineExtraction.TryExtractSingleValueOption(args, "--settings-override", out var path, out var rest))
            return null;
        args = rest;
        return path;
    }

    private static readonly string[] _initializeFlags = new[] { "--initialize", "-i" };
    private static readonly string[] _cleanupInitFlags = new[] { "--cleanup-init" };

    /// <summary>
    /// Initialize takes precedence: if both flags are given, only the initialize scope is returned.
    /// </summary>
    private static bool TryParseComponentInitialization(string[] args, out ComponentInitializationOptions options)
    {
        options = new ComponentInitializationOptions();

        if (TryExtractScopedOption(args, _initializeFlags, out var initScope))
        {
            options = new ComponentInitializationOptions { Initialize = initScope };
            return true;
        }

        if (TryExtractScopedOption(args, _cleanupInitFlags, out var cleanupScope))
        {
            options = new ComponentInitializationOptions { CleanupInit = cleanupScope };
            return true;
        }

        return false;
    }

    // Recognises any of the given flag aliases followed by a "user" or "system" scope value.
    private static bool TryExtractScopedOption(string[] args, string[] flags, out Scope scope)
    {
        // The default is returned only together with false, so callers must check the result
        // before reading scope.
        scope = Scope.User;

        for (var i = 0; i < args.Length; i++)
        {
            // Only the first matching alias is handled. The loop returns or throws there, so
            // repeated flags are ignored.
            if (!flags.Any(name => string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase)))
                continue;

            // The error message names the first alias in the list, even when a different alias was
            // typed.
            var scopeArg = i + 1 < args.Length ? args[i + 1] : null;
            if (string.Equals(scopeArg, "user", StringComparison.OrdinalIgnoreCase))
                scope = Scope.User;
            else if (string.Equals(scopeArg, "system", StringComparison.OrdinalIgnoreCase))
                scope = Scope.System;
            else
                throw new ArgumentException(
                    $"Option '{flags[0]}' requires a value of 'user' or 'system', but got '{scopeArg ?? "<missing>"}'.");
            return true;
        }

        return false;
    }

    // --wipe-cef-cache [path]. The optional path operand is taken unless it is another flag; absent → null.
    private static bool TryParseCefCacheReset(string[] args, out CefCacheResetOptions options)
    {
        options = new CefCacheResetOptions();

        for (var i = 0; i < args.Length; i++)
        {
            if (!string.Equals(args[i], "--wipe-cef-cache", StringComparison.OrdinalIgnoreCase))
                continue;

            var next = i + 1 < args.Length ? args[i + 1] : null;
            // Only a "--" prefix marks the next token as a flag. A single-dash token such as "-i"
            // is taken as the path.
            var path = next != null && !next.StartsWith("--", StringComparison.Ordinal) ? next : null;
            options = new CefCacheResetOptions { ExplicitPath = path };
            return true;
        }

        return false;
    }

    // --veloapp-* flags are passed by Velopack to matching executables.
    private static bool TryParseVelopackOptions(string[] args, out VelopackOptions options)
    {
        options = new VelopackOptions();
        var found = false;

        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i];
            var next = i + 1 < args.Length ? args[i + 1] : null;

            // Flag names here are compared case-sensitively, unlike every other flag in this
            // parser.
            switch (arg)
            {
                case "--veloapp-install":
                    // A hook flag in the last position is skipped without a value and does not
                    // count as found.
                    if (next is null) break;
                    // Each match replaces the whole options object, so when several hooks are
                    // present only the last one is kept.
                    options = new VelopackOptions { Install = next };
                    found = true;
                    // The value is consumed here so it is not examined as a flag on the next pass.
                    i++;
                    break;
                case "--veloapp-updated":
                    if (next is null) break;
                    options = new VelopackOptions { Updated = next };
                    found = true;
                    i++;
                    break;
                case "--veloapp-obsolete":
                    if (next is null) break;
                    options = new VelopackOptions { Obsolete = next };
                    found = true;
                    i++;
                    break;
                case "--veloapp-uninstall":
                    if (next is null) break;
                    options = new VelopackOptions { Uninstall = next };
                    found = true;
                    i++;
                    break;
            }
        }

        return found;
    }

    private static int ParseIntArgument(string[] args, string name)
    {
        // The bound stops one before the end, so the name always has a following value. A
        // non-numeric value makes the search continue to a later occurrence.
        for (var i = 0; i < args.Length - 1; i++)
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase) &&
                int.TryParse(args[i + 1], out var value))
                return value;

        // Zero stands for "not given". This matches the RemoteDebuggingPort property, where 0
        // means unspecified.
        return 0;
    }

    private static bool IsFilesystemPath(string value)
    {
        // Accepts drive paths such as "C:\x" and UNC paths such as "\\server\share". The length
        // check guarantees index 1 exists. "C:" on its own is rejected.
        return value.Length > 2 && (value[1] == ':' || value.StartsWith("\\\\", StringComparison.Ordinal));
    }

    /// <summary>
    ///     Gets the help text to display.
    /// </summary>
    public static string GetHelpText()
    {
        // This is a raw string literal. Its indentation is trimmed up to the closing quotes, so
        // the text keeps its left margin.
        return """
               Lornetec Clean

               Usage:
                 ZaldeRex.exe [options] [file...]

               Options:
                 --help                          Show this help message
                 --version                       Show version information
                 --admin-profile-editor          Open the admin profile editor for Group Policy
                 --restart                       Restart after update (internal use)
                 --remoteDebuggingPort <port>    Enable CDP remote debugging on the specified port
                 --settings-override <path>      Apply run-only setting overrides from a JSON file (registry untouched)
                 -i, --initialize <user|system>  Register the zalderex:// URL scheme and context menu, then exit
                 --cleanup-init <user|system>    Remove the zalderex:// URL scheme and context menu, then exit
                 --wipe-cef-cache [path]         Delete the CEF cache root (defaults to the temp location), then exit.
                                                 With a path, the DMS sign-in profiles are kept

               Examples:
                 ZaldeRex.exe                         Launch Lornetec Clean
                 ZaldeRex.exe "C:\path\to\file.docx"  Open file for metadata cleaning
               """;
    }
}

/// <summary>
///     No command-line arguments were provided.
/// </summary>
public class EmptyOptions : ICommandLineOptions;

/// <summary>
///     --help was requested.
/// </summary>
public class HelpRequested : ICommandLineOptions;

/// <summary>
///     --version was requested.
/// </summary>
public class VersionRequested : ICommandLineOptions;

/// <summary>
///     Arguments were not recognized.
/// </summary>
public class UnknownOptions : ICommandLineOptions;

/// <summary>
///     An IPC message should be forwarded to the running application.
/// </summary>
public class IpcMessageOptions : ICommandLineOptions
{
    /// <summary>
    ///     The IPC message string to send to the running application.
    /// </summary>
    public required string IpcMessage { get; init; }
}

/// <summary>
///     Options for launching a full Lornetec Clean desktop instance.
/// </summary>
public class ZaldeRexDesktopOptions : ICommandLineOptions
{
    /// <summary>
    ///     Gets a value indicating whether this is a restart after update.
    /// </summary>
    public bool Restart { get; init; }

    /// <summary>
    ///     Gets a value indicating whether startup is silent (e.g., started at login).
    /// </summary>
    public bool SilentStartUp { get; init; }

    /// <summary>
    ///     Gets the application mode (normal desktop or Admin Profile Editor).
    /// </summary>
    public AppMode AppMode { get; init; }

    /// <summary>
    ///     Gets the CDP remote debugging port, or 0 when not specified.
    /// </summary>
    public int RemoteDebuggingPort { get; init; }
}

/// <summary>
///     Options for per-user or per-machine component setup (install/uninstall).
/// </summary>
public class ComponentInitializationOptions : ICommandLineOptions
{
    /// <summary>
    ///     Gets the scope to install the URL scheme and context menu registration, or null if not installing.
    /// </summary>
    public Scope? Initialize { get; init; }

    /// <summary>
    ///     Gets the scope to remove the URL scheme and context menu registration, or null if not removing.
    /// </summary>
    public Scope? CleanupInit { get; init; }
}

/// <summary>
///     Options for wiping the CEF cache root. Does not run the app.
/// </summary>
public class CefCacheResetOptions : ICommandLineOptions
{
    // An explicit cache-root path to wipe (the DMS sign-in profiles are kept); null wipes the temp default.
    public string? ExplicitPath { get; init; }
}

/// <summary>
///     Options passed by Velopack during install/update/uninstall lifecycle events.
/// </summary>
public class VelopackOptions : ICommandLineOptions
{
    /// <summary>
    ///     Gets the current version when Velopack is installing Lornetec Clean.
    /// </summary>
    public string? Install { get; init; }

    /// <summary>
    ///     Gets the post-update version when Velopack has updated Lornetec Clean.
    /// </summary>
    public string? Updated { get; init; }

    /// <summary>
    ///     Gets the obsolete version during update cleanup.
    /// </summary>
    public string? Obsolete { get; init; }

    /// <summary>
    ///     Gets the version being uninstalled.
    /// </summary>
    public string? Uninstall { get; init; }
}
