using Lornetec.Bind.Types;
using Lornetec.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lornetec.Bind.Engine.Settings;

/// <summary>Bind's settings, as typed setting records. <see cref="From(SettingsNamespace)"/> reads the live
/// settings; <see cref="From(InMemorySettingsBackend, JsonObject, IReadOnlyDictionary{string, string})"/>
/// first fills an in-memory backend from a policy object and admin values.
/// </summary>
public sealed record BindSettingsSource
{
    /// <summary>The settings namespace Bind's settings live under.
    /// </summary>
    public const string Namespace = @"Bind\Settings";

    /// <summary>The user's collection json.
    /// </summary>
    public required StringSetting UserCollection { get; init; }
    /// <summary>The backup of <see cref="UserCollection"/>.
    /// </summary>
    public required StringSetting UserCollectionBackup { get; init; }

    /// <summary>Patterns forced on for every user.
    /// </summary>
    public required StringSetting AlwaysOnPatternIds { get; init; }
    /// <summary>Patterns on unless the user turns them off, same format.
    /// </summary>
    public required StringSetting DefaultOnPatternIds { get; init; }
    /// <summary>The user's additions, same format.
    /// </summary>
    public required StringSetting UserOnPatternIds { get; init; }
    /// <summary>The user's out-list, same format.
    /// </summary>
    public required StringSetting UserOffPatternIds { get; init; }

    /// <summary>Whether the admin allows a user to define their own patterns.
    /// </summary>
    public required BooleanSetting AllowUserDefined { get; init; }

    /// <summary>The admin default rule pack id; blank - none.
    /// </summary>
    public required StringSetting DefaultPackId { get; init; }

    /// <summary>Whether updating is allowed in a matter.
    /// </summary>
    public required BooleanSetting AllowUpdateInMatter { get; init; }
    /// <summary>Whether customising is allowed in a matter.
    /// </summary>
    public required BooleanSetting AllowCustomiseInMatter { get; init; }
    /// <summary>Whether regex patterns are allowed.
    /// </summary>
    public required BooleanSetting AllowRegex { get; init; }

    /// <summary>The admin default numbering style id; blank - none.
    /// </summary>
    public required StringSetting DefaultNumberingStyleId { get; init; }

    /// <summary>Whether pattern suggestions are offered.
    /// </summary>
    public required BooleanSetting SuggestionsEnabled { get; init; }

    /// <summary>The width given to redaction lists.
    /// </summary>
    public required IntegerSetting RedactListWidth { get; init; }

    /// <summary>The admin's rule packs.
    /// </summary>
    public required StringSetting AdminRulePacks { get; init; }
    /// <summary>The admin's patterns.
    /// </summary>
    public required StringSetting AdminPatterns { get; init; }

    /// <summary>Whether this source was made by <see cref="ForAdminEditor"/>.
    /// </summary>
    public bool AdminEditor { get; private init; }

    /// <summary>Settings over an empty in-memory backend, for the admin editor.
    /// </summary>
    public static BindSettingsSource ForAdminEditor()
    {
        // AdminEditor has a private init, so the with expression here is the only place it becomes
        // true. Every setting reads its default because the backend starts empty.
        return From(new InMemorySettingsBackend()) with { AdminEditor = true };
    }

    /// <summary>Reads the live settings.
    /// </summary>
    public static BindSettingsSource From(SettingsNamespace settings)
    {
        // The setting names here must match the values in TagAliases and the admin names, or
        // seeded values won't be read back. Any default or tier given here applies when no tier
        // holds the name.
        return new BindSettingsSource
        {
            UserCollection = settings.LoadString("UserCollection"),
            UserCollectionBackup = settings.LoadString("UserCollection.bak"),

            AlwaysOnPatternIds = settings.LoadString("AlwaysOnPatterns", "", TierScope.Admin),
            DefaultOnPatternIds = settings.LoadString("DefaultOnPatterns", "", TierScope.Admin),
            UserOnPatternIds = settings.LoadString("PatternsOn"),
            UserOffPatternIds = settings.LoadString("PatternsOff"),

            AllowUserDefined = settings.Bool("AllowUserDefined", true, TierScope.Control),

            DefaultPackId = settings.LoadString("DefaultRulePack", "", TierScope.Admin),

            AllowUpdateInMatter = settings.Bool("AllowUpdateInMatter", true, TierScope.Control),
            AllowCustomiseInMatter = settings.Bool("AllowCustomiseInMatter", true, TierScope.Control),
            AllowRegex = settings.Bool("AllowRegex", false, TierScope.Control),

            DefaultNumberingStyleId = settings.LoadString("DefaultNumberingStyle", "", TierScope.Admin),

            SuggestionsEnabled = settings.Bool("SuggestionsEnabled", true, TierScope.Admin),

            RedactListWidth = settings.LoadInt("RedactListWidth"),

            AdminRulePacks = settings.LoadString("AdminRulePacks", "", TierScope.Control),
            AdminPatterns = settings.LoadString("AdminPatterns", "", TierScope.Control),
        };
    }

    /// <summary>Writes the known policy keys and the admin values into the backend's store tier, then
    /// reads the settings from it.
    /// </summary>
    public static BindSettingsSource From(InMemorySettingsBackend backend,
        JsonObject? policy = null, IReadOnlyDictionary<string, string>? admin = null)
    {
        // A null policy acts as an empty one. Only keys listed in TagAliases are used, and keys
        // whose value is JSON null are skipped, so unknown policy keys are silently ignored.
        foreach ((string key, JsonNode? value) in policy ?? new JsonObject())
        {
            // Policy keys mapped to the persisted-settings names.
            if (TagAliases.TryGetValue(key, out string? tag) && value is not null)
            {
                // Arrays are stored comma-joined, so ["a","b"] becomes "a,b" and a null element
                // leaves an empty slot, as in ",a". True and false stay booleans. Any other value
                // must be a JSON string, since it is cast to string.
                backend.Set(SettingTier.Store, Namespace, tag, value.GetValueKind() switch
                {
                    JsonValueKind.Array => string.Join(",", value.AsArray().Select(x => (string?)x)),
                    JsonValueKind.True or JsonValueKind.False => value.GetValue<bool>(),
                    _ => (object)((string?)value ?? ""),
                });
            }
        }

        // Admin values go over the policy keys.
        foreach ((string name, string value) in admin ?? new Dictionary<string, string>())
        {
            // Admin names are written as given, not mapped through TagAliases, and come after the
            // policy loop, so a name that a policy key also maps to ends up with the admin value.
            backend.Set(SettingTier.Store, Namespace, name, value);
        }

        // This reads only after both loops have written, so every setting sees the seeded store
        // tier.
        return From(backend.Namespace(Namespace));
    }

    /// <summary>Policy keys to Bind's setting names.
    /// </summary>
    static readonly Dictionary<string, string> TagAliases = new(StringComparer.Ordinal)
    {
        ["alwaysOnPatternIds"] = "AlwaysOnPatterns",
        ["defaultOnPatternIds"] = "DefaultOnPatterns",
        ["allowUserDefined"] = "AllowUserDefined",
        ["defaultPackId"] = "DefaultRulePack",
        ["allowUpdateInMatter"] = "AllowUpdateInMatter",
        ["allowCustomiseInMatter"] = "AllowCustomiseInMatter",
        ["allowRegex"] = "AllowRegex",
        ["defaultNumberingStyleId"] = "DefaultNumberingStyle",
        ["suggestionsEnabled"] = "SuggestionsEnabled",
    };
}
