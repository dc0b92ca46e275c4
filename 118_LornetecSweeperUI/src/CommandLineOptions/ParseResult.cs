/*
 * Pairs the parsed command-line options with an optional settings override path.
 */
namespace Lornetec.Sweeper.UI.CommandLineOptions;

public sealed record ParseResult(
    ICommandLineOptions Options,
    string? SettingsOverridePath);
