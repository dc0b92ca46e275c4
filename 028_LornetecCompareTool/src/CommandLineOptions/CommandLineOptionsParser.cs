/*
 * Turns the raw process arguments into one options object that picks the app's start-up mode, plus
 * an optional settings override path. Parse first strips "--settings-override" and its value.
 * ParseCommandLineOptions then tries the remaining arguments against a fixed sequence of checks
 * and returns the first match, so the order of those checks decides which mode wins. Help and
 * version are detected by hand because the shared parser has the library's own handling switched
 * off. GetHelpText builds the usage text with a separate parser.
 */
using CommandLine;
using CommandLine.Text;
using Lornetec.CompareTool.BackgroundWorker.Core;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.CommandLineOptions;

/// <summary>
/// SettingsOverridePath is null when no "--settings-override" value was found or when the argument
/// list was empty.
/// </summary>
public sealed record ParseResult(ICommandLineOptions Options, string? SettingsOverridePath);

public static class CommandLineOptionsParser
{
    /// <summary>
    /// Shared by every parse attempt below. Automatic help and version are off, so "--help" and
    /// "--version" are left to the explicit checks in ParseCommandLineOptions rather than handled
    /// by the library.
    /// </summary>
    private static readonly Parser PARSER
        = new(
            options =>
            {
                options.AutoHelp = false;
                options.AutoVersion = false;
            });

    private static readonly string[] EMPTY_ARGS_CONTAINING_HELP_OPTION = ["--help"];

    public static ParseResult Parse(string[] args)
    {
        if (!args.Any())
            return new ParseResult(new EmptyOptions(), null);

        // The array passed by ref is replaced by the remaining arguments, so the override option
        // and its value never reach the mode parsing.
        var settingsOverridePath = ExtractSettingsOverridePath(ref args);
        var options = ParseCommandLineOptions(args);
        return new ParseResult(options, settingsOverridePath);
    }

    static ICommandLineOptions ParseCommandLineOptions(string[] a)
    {
        if (!a.Any())
            return new EmptyOptions();
        // This runs before any other check, so "--help" anywhere wins, even when "--version" or
        // "--activate-license" is also present.
        if (a.Contains("--help"))
            return new HelpRequested();
        if (a.Contains("--version"))
            return new VersionRequested();

        if (a[0] == "--activate-license")
        {
            // Only the exact form "--activate-license KEY" is accepted; for example
            // ["--activate-license"] and ["--activate-license", "K", "x"] both give
            // UnknownOptions.
            if (a.Length != 2)
                return new UnknownOptions();

            var licenseKey = a[1];
            // A blank value or a following option such as "--foo" is rejected rather than taken as
            // the key.
            if (string.IsNullOrWhiteSpace(licenseKey) || licenseKey.StartsWith("--", StringComparison.Ordinal))
                return new UnknownOptions();

            return new ActivateLicenseOptions { LicenseKey = licenseKey };
        }

        if (a[0].StartsWith("lornetec://silent", StringComparison.Ordinal))
            return new OtherDesktopOptions { SilentStartUp = true };

        // A successful parse whose HasValue is false is passed over, so the Velopack and desktop
        // option types still get a chance.
        if (PARSER.ParseArguments<ComponentInitializationOptions>(a) is Parsed<ComponentInitializationOptions> init
            && init.Value.HasValue)
            return init.Value;

        if (PARSER.ParseArguments<VelopackOptions>(a) is Parsed<VelopackOptions> velopackParsed)
            return velopackParsed.Value;

        if (PARSER.ParseArguments<OtherDesktopOptions>(a) is Parsed<OtherDesktopOptions> desktopParsed)
            return desktopParsed.Value;

        try
        {
            // Arguments are joined with semicolons, so ["a", "b"] becomes "a;b".
            // IpcMessageParser.Parse is called only to validate that string. An ArgumentException
            // means it is not an IPC message, and control falls through to UnknownOptions.
            var concatedArgs = a.StringJoin(";");
            IpcMessageParser.Parse(concatedArgs, false);
            return new IpcMessageOptions { IpcMessage = concatedArgs };
        }
        catch (ArgumentException) { }

        return new UnknownOptions();
    }

    static string? ExtractSettingsOverridePath(ref string[] args)
    {
        if (!CommandLineExtraction.TryExtractSingleValueOption(args, "--settings-override",
                out var path, out var remainingArgs))
            return null;

        args = remainingArgs;
        return path;
    }

    public static string GetHelpText()
    {
        // Unlike PARSER, this parser keeps automatic help at its default, so parsing "--help"
        // yields a result that HelpText.AutoBuild renders wrapped at 80 columns. The parser is
        // disposed on return.
        using var helpParser = new Parser(options => options.AutoVersion = false);
        ParserResult<ComponentInitializationOptions> parserResult = helpParser.ParseArguments<ComponentInitializationOptions>(
            EMPTY_ARGS_CONTAINING_HELP_OPTION);
        return HelpText.AutoBuild(parserResult, 80);
    }
}

public sealed partial record ComponentInitializationOptions: ICommandLineOptions
{
    [Option(
        'i',
        "initialize",
        HelpText = "Installs Word and Outlook Add-ins, Windows Context Menu, and Lornetec URL scheme. "
                   + "Choose 'User' to initialize for the current user or 'System' for all users on this "
                   + "machine. The application will exit after initialization.")]
    public Scope? Initialize { get; init; }

    [Option(
        "cleanup-init",
        HelpText = "Cleans up previously initialized settings, including Word and Outlook Add-ins, "
                   + "Windows Context Menu, and Lornetec URL scheme. Specify 'User' to clean settings "
                   + "for the current user or 'System' for all users. The application will exit after cleanup.")]
    public Scope? CleanupInit { get; init; }

    /// <summary>
    /// The explicit check in ParseCommandLineOptions handles this flag when it comes first;
    /// declaring it here also lists it in the generated help text.
    /// </summary>
    [Option(
        "activate-license",
        MetaValue = "KEY",
        HelpText = "Activate this machine non-interactively with the given license key, then exit. "
                   + "No window or dialogs are shown. Exit codes: 0 success, 2 not found, 3 product mismatch, "
                   + "4 expired, 5 too many activations, 6 network failure, 7 other, 8 another instance running.")]
    public string? ActivateLicenseKeyForHelp { get; init; }
}

public class EmptyOptions: ICommandLineOptions;

public class HelpRequested: ICommandLineOptions;

public class VersionRequested: ICommandLineOptions;

public class UnknownOptions: ICommandLineOptions;

public sealed record ActivateLicenseOptions: ICommandLineOptions
{
    /// <summary>
    /// Defaults to empty, but ParseCommandLineOptions creates this only with a non-blank key.
    /// </summary>
    public string LicenseKey { get; init; } = string.Empty;
}

public class IpcMessageOptions: ICommandLineOptions
{
    public required string IpcMessage { get; init; }
}
