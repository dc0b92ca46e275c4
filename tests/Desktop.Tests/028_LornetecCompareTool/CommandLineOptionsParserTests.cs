/*
 * CommandLineOptionsParser.Parse returns the chosen Options, one of several types, along with
 * SettingsOverridePath. "--settings-override" and its value are removed first. "--help" and
 * "--version" win wherever they stand. "--activate-license" needs exactly one key. The other
 * option parsers are then tried in turn. Plain file arguments become one IPC message.
 */
using Lornetec.CompareTool.CommandLineOptions;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// The desktop's command line as Program reads it: activation, the settings override, help/version,
/// the option parsers in turn and the IPC-message fallback.
/// </summary>
public class CommandLineOptionsParserTests
{
    [Fact]
    public void Activate_license_takes_exactly_one_key()
    {
        var activation = Assert.IsType<ActivateLicenseOptions>(CommandLineOptionsParser.Parse(["--activate-license", "KEY-1"]).Options);
        Assert.Equal("KEY-1", activation.LicenseKey);

        // Anything more than one key, or a flag where the key should be, gives UnknownOptions
        // instead of taking a guess.
        Assert.IsType<UnknownOptions>(CommandLineOptionsParser.Parse(["--activate-license", "KEY-1", "--restart"]).Options);
        Assert.IsType<UnknownOptions>(CommandLineOptionsParser.Parse(["--activate-license", "--restart"]).Options);
    }

    [Fact]
    public void Settings_override_is_taken_out_wherever_it_stands()
    {
        // The override pair is removed first, which leaves "--activate-license KEY-1" for the
        // activation check.
        var parsed = CommandLineOptionsParser.Parse(["--activate-license", "--settings-override", "override.json", "KEY-1"]);

        Assert.Equal("override.json", parsed.SettingsOverridePath);
        Assert.Equal("KEY-1", Assert.IsType<ActivateLicenseOptions>(parsed.Options).LicenseKey);
        // With no override the path is null.
        Assert.Null(CommandLineOptionsParser.Parse(["--restart"]).SettingsOverridePath);
    }

    [Fact]
    public void Help_and_version_win_wherever_they_stand()
    {
        // No arguments at all gives EmptyOptions, not help.
        Assert.IsType<EmptyOptions>(CommandLineOptionsParser.Parse([]).Options);
        Assert.IsType<HelpRequested>(CommandLineOptionsParser.Parse(["a.docx", "--help"]).Options);
        Assert.IsType<VersionRequested>(CommandLineOptionsParser.Parse(["--initialize", "User", "--version"]).Options);
    }

    [Fact]
    public void Option_parsers_are_tried_in_turn()
    {
        var init = Assert.IsType<ComponentInitializationOptions>(CommandLineOptionsParser.Parse(["--cleanup-init", "System"]).Options);
        // "--cleanup-init System" sets only CleanupInit, and Initialize stays null.
        Assert.Equal(Scope.System, init.CleanupInit);
        Assert.Null(init.Initialize);

        Assert.True(Assert.IsType<OtherDesktopOptions>(CommandLineOptionsParser.Parse(["--restart"]).Options).Restart);
        Assert.True(Assert.IsType<OtherDesktopOptions>(CommandLineOptionsParser.Parse(["lornetec://silent"]).Options).SilentStartUp);
        Assert.Equal("1.2.3", Assert.IsType<VelopackOptions>(CommandLineOptionsParser.Parse(["--veloapp-updated", "1.2.3"]).Options).Updated);
    }

    [Fact]
    public void Files_named_on_the_command_line_become_one_ipc_message()
    {
        var options = CommandLineOptionsParser.Parse(["/docs/old.docx", "/docs/new.docx"]).Options;

        // The paths are joined with ';' in the order they were given.
        Assert.Equal("/docs/old.docx;/docs/new.docx", Assert.IsType<IpcMessageOptions>(options).IpcMessage);
    }
}
