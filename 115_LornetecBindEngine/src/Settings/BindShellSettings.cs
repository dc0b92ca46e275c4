using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Bind.Types;
using Lornetec.Settings;

namespace Lornetec.Bind.Engine.Settings;

/// <summary>
/// Desktop-shell settings: Intake options plus the workstation-shell settings, read from the
/// <c>Bind\Settings</c> namespace and the <c>Bind\iManage</c> namespace.
/// </summary>
/// <param name="IntakeIncludeSubfolders">
/// <see cref="SettingsNamespace.Bool(string, bool, TierScope, bool)"/> (default <see langword="true" />; tier
/// <see cref="TierScope.Global" />): Whether Intake inventories include subfolders.
/// </param>
/// <param name="IntakeFileTypes">
/// <see cref="SettingsNamespace.LoadString(string, string, TierScope, bool)"/> (default <see cref="string.Empty" />; tier
/// <see cref="TierScope.Global" />): Intake FileType filter as <c>,</c>-delimited names.
/// </param>
/// <param name="ImanageServerUrl">
/// <see cref="SettingsNamespace.LoadString(string, string, TierScope, bool)"/> (default <see cref="string.Empty" />;
/// tier <see cref="TierScope.Global" />; namespace <see cref="BindShellSettings.ImanageNamespace" />): The iManage
/// server URL (<c>ServerUrl</c> setting in the <c>Bind\iManage</c> namespace).
/// </param>
/// <param name="DetailedLoggingUntil">
/// <see cref="SettingsNamespace.LoadString(string, string, TierScope, bool)"/> (default <see cref="string.Empty" />;
/// tier <see cref="TierScope.Global" />): The instant detailed logging is enabled until, carried as its string form.
/// </param>
/// <param name="TermsAcceptedVersion">
/// <see cref="SettingsNamespace.LoadString(string, string, TierScope, bool)"/> (default <see cref="string.Empty" />;
/// tier <see cref="TierScope.Global" />): The version string of the Terms the user last accepted.
/// </param>
/// <param name="TermsAccepted">
/// <see cref="SettingsNamespace.Bool(string, bool, TierScope, bool)"/> (default <see langword="false" />; tier
/// <see cref="TierScope.User" />): Whether the user accepted the current Terms.
/// </param>
public sealed record BindShellSettings(
    BooleanSetting IntakeIncludeSubfolders,
    StringSetting IntakeFileTypes,
    StringSetting ImanageServerUrl,
    StringSetting DetailedLoggingUntil,
    StringSetting TermsAcceptedVersion,
    BooleanSetting TermsAccepted)
{
    /// <summary>The <c>Bind\iManage</c> namespace — the iManage binding's own namespace, separate from the product's <c>Bind\Settings</c>.</summary>
    public const string ImanageNamespace = "Bind\\iManage";

    /// <summary>
    /// Builds a filled <see cref="BindShellSettings"/> from a <see cref="SettingsNamespace"/> — the defaulted
    /// accessor primitives only.
    /// </summary>
    /// <param name="settings">The <c>Bind\Settings</c> namespace.</param>
    /// <param name="imanage">The <c>Bind\iManage</c> namespace.</param>
    public static BindShellSettings From(SettingsNamespace settings, SettingsNamespace imanage)
    {
        // Arguments are positional and must follow the record's parameter order. The keys come
        // from nameof, so renaming a property changes the stored key it reads. ServerUrl is the
        // one literal key, and it lives in the separate iManage namespace.
        return new BindShellSettings(
            settings.Bool(nameof(IntakeIncludeSubfolders), true, TierScope.Global),
            settings.LoadString(nameof(IntakeFileTypes), string.Empty, TierScope.Global, false),
            imanage.LoadString("ServerUrl", string.Empty, TierScope.Global, false),
            settings.LoadString(nameof(DetailedLoggingUntil), string.Empty, TierScope.Global, false),
            settings.LoadString(nameof(TermsAcceptedVersion), string.Empty, TierScope.Global, false),
            settings.Bool(nameof(TermsAccepted), false, TierScope.User));
    }

    /// <inheritdoc cref="From(SettingsNamespace, SettingsNamespace)" />
    public static BindShellSettings From(InMemorySettingsBackend backend)
    {
        // This literal must match the namespace the shell's settings are written to, since only
        // ImanageNamespace has a constant.
        return From(backend.Namespace("Bind\\Settings"), backend.Namespace(ImanageNamespace));
    }

    /// <summary>The shell's settings registry — <see cref="BindSettingsRegistry.Shell" />.</summary>
    public static BindShellSettings Registry()
    {
        return BindSettingsRegistry.Shell;
    }

    /// <summary>
    /// Parses the persisted <see cref="IntakeFileTypes"/> <c>,</c>-delimited value into typed
    /// <c>FileTypes</c> (defined names) plus the remaining names, including numeric ones, that are not taken as types.
    /// </summary>
    public static (IReadOnlyList<FileType> FileTypes, IReadOnlyList<string> LegacyNumeric) FileTypes(string value)
    {
        var typed = new List<FileType>();
        var legacy = new List<string>();
        // value must not be null, because Split is called on it directly. An empty or all-comma
        // value gives two empty lists. Blank and whitespace-only entries are dropped, and
        // surrounding spaces are trimmed.
        foreach (var name in value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Enum.TryParse also accepts numbers, and IsDefined lets a number through if it
            // matches a defined value. The int.TryParse test therefore routes every integer name,
            // such as "3", to the leftover list, even when it matches a type. Name matching
            // ignores case.
            if (Enum.TryParse<FileType>(name, true, out var ft) && Enum.IsDefined(ft) && int.TryParse(name, out _) is false)
            {
                typed.Add(ft);
            }
            else
            {
                // Unknown names and numeric names keep their input order and duplicates, so the
                // stored text can be rebuilt from them.
                legacy.Add(name);
            }
        }

        // Distinct removes repeated types and keeps first-seen order, so "Pdf,pdf,Docx" gives
        // [Pdf, Docx].
        return (typed.Distinct().ToList(), legacy);
    }
}
