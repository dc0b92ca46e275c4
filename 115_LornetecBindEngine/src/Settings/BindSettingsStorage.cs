using Lornetec.Bind.Types;
using Lornetec.Settings.Collections;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lornetec.Bind.Engine.Settings;

/// <summary>The backup-file <see cref="CollectionFormat"/> - the ready instance to register, and the
/// kind names so a caller can check its own subset against <see cref="Kinds"/>.
/// </summary>
public static class BindSettingsStorage
{
    /// <summary>The collection's schema version.
    /// </summary>
    public const int Version = 1;

    /// <summary>The list kinds.
    /// </summary>
    public static readonly IReadOnlyList<string> Kinds =
    [
        "rulePacks",
        "patterns",
        "audienceLists",
        "numberingStyles",
    ];

    /// <summary>Each kind's record type - a check that its item actually is one.
    /// </summary>
    static readonly Dictionary<string, System.Type> ItemType = new(System.StringComparer.Ordinal)
    {
        ["rulePacks"] = typeof(RulePack),
        ["patterns"] = typeof(PatternDto),
        ["audienceLists"] = typeof(AudienceList),
        ["numberingStyles"] = typeof(NumberingStyleDto),
    };

    /// <summary>The format to hand Bind for backup files of the user's collection.
    /// </summary>
    public static readonly CollectionFormat Format = new()
    {
        Version = Version,
        Lists = Kinds,
        CheckItem = ValidateItem,
        CheckAdminItem = ValidateAdminItem,
    };

    /// <summary>An item must have a string name and deserialize as its kind's record type.
    /// </summary>
    static string? ValidateItem(string kind, JsonObject item)
    {
        // A missing, null or non-string name fails before any deserialize. A null return means the
        // item is valid.
        if (item["name"] is not { } name || name.GetValueKind() != JsonValueKind.String)
        {
            return "no name";
        }

        // The check runs on a copy with source forced to "admin", so the caller's item is never
        // changed and its own source value doesn't decide the outcome.
        JsonObject copy = (JsonObject)item.DeepClone();
        copy["source"] = "admin";
        try
        {
            // ItemType[kind] throws for a kind missing from the map, so Kinds and ItemType must
            // list the same names. The result is discarded, since only a thrown JsonException
            // marks the item invalid.
            JsonSerializer.Deserialize(copy, ItemType[kind], BindJson.Options);
            return null;
        }
        catch (JsonException ex) { return ex.Message; }
    }

    /// <summary>An admin rule pack must pass the rule pack checks; other kinds are not checked.
    /// </summary>
    static string? ValidateAdminItem(string kind, JsonObject item)
    {
        if (kind != "rulePacks")
        {
            return null;
        }

        JsonObject copy = (JsonObject)item.DeepClone();
        copy["source"] = "admin";
        // A JsonException from this deserialize isn't caught here, unlike in ValidateItem.
        IReadOnlyList<RulePackChecks.Problem> problems =
            RulePackChecks.Problems(JsonSerializer.Deserialize<RulePack>(copy, BindJson.Options));
        // An empty problem list means valid.
        return problems.Count != 0 ? string.Join("; ", problems) : null;
    }
}
