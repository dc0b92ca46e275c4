/*
 * Checks and applies partial edits to a bundle's rule pack. CheckSent screens the patch's shape
 * against the nested Allowed table. CheckBundle forks the current pack with the patch,
 * deserialises the result into a RulePack, runs RulePackChecks.Problems and then SetRulePack's
 * identity check. Project repeats the same fork and hands the result to SetRulePack.MoveTo.
 * PreviewTo builds the same fork without refusing anything, and CanonicalJson gives the stable
 * text that Finalised hashes.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Settings;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// Setup: merge a partial edit into the bundle's rule pack (DS1).
/// Merge is partial—present values overwrite, absent inherit,
/// arrays replace. The forked pack is validated against both
/// the schema's structure AND J24's engine bounds (via
/// <see cref="RulePackChecks.Problems" />); refusal names the
/// JSON path. First customise forks: id derived from base, and
/// <c>customisedFrom</c> stamps base identity.
/// </summary>
internal sealed class CustomiseRulePack : OperationKind<JsonObject>
{
    /// <summary>
    /// Within compares against this sentinel by reference. A key mapped to it, such as
    /// templates.document, may appear in a patch only with a JSON null value.
    /// </summary>
    private static readonly object Empty = new();

    // Template document text is not customisable in v1:
    // the bundled package text is the contract.
    private static readonly Dictionary<string, object?> Allowed =
        new(StringComparer.Ordinal)
        {
            ["changePolicy"] = Keys("numbering", "numberingScope",
                "numberingStart", "sectionNumbers", "sectionSeparator",
                "reservedZones"),
            ["identifierSeries"] = null,
            ["stamps"] = null,
            ["paper"] = Keys("size", "fitStandardPages"),
            ["templates"] = new Dictionary<string, object?>(
                StringComparer.Ordinal)
            {
                ["index"] = Keys("enabled", "layout", "columns",
                    "dateFormat", "groupBySection", "struckOut"),
                ["cover"] = Keys("layout", "enabled", "fields", "crest"),
                ["labels"] = Keys("indexHeading", "columns", "between",
                    "partiesJoiner", "preparedBy", "struckOut",
                    "pageRangeSeparator", "slipSheet", "placeholder",
                    "withdrawn", "removed", "pointer"),
                ["placeholderPointer"] = null,
                ["document"] = Empty,
                ["font"] = null,
                ["headingSizePt"] = null,
                ["bodySizePt"] = null
            }
        };

    /// <summary>
    /// Relaxed escaping keeps characters such as non-ASCII letters unescaped, so they appear as-is
    /// in the canonical text and therefore in its hash.
    /// </summary>
    private static readonly JsonSerializerOptions Compact = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    /// <summary>
    /// Builds a leaf level of Allowed in which each listed key maps to null, so any value under
    /// that key is accepted.
    /// </summary>
    private static Dictionary<string, object?> Keys(
        params string[] keys) =>
        keys.ToDictionary(k => k, _ => (object?)null, StringComparer.Ordinal);

    /// <summary>
    /// Walks the patch alongside the allowed tree. For example, {"paper":{"size":"A4"}} passes,
    /// {"paper":{"margin":1}} fails because margin is not listed, and an empty object {} passes
    /// because All holds on no fields.
    /// </summary>
    private static bool Within(object? allowed, JsonNode? patch)
    {
        if (allowed == Empty)
        {
            // An Empty entry allows the key only when its value is a JSON null.
            return patch == null;
        }
        if (allowed is not Dictionary<string, object?> object_)
        {
            // A null entry accepts any value, including arrays and scalars.
            return true;
        }
        // A non-object value where a table is expected, including a missing or null patch at the
        // top level, is rejected.
        return patch is JsonObject body &&
            body.All(f =>
                object_.TryGetValue(f.Key, out var m) && Within(m, f.Value));
    }

    /// <summary>
    /// For example, base "standard" and bundle "b1" give "standard~b1".
    /// </summary>
    internal static string ForkId(string baseId, string bundleId) =>
        baseId + "~" + bundleId;

    public override string? CheckSent(JsonNode? payload)
    {
        // A payload with no patch field reaches Within as null, fails the top-level object test
        // and is refused.
        if (!Within(Allowed, payload?["patch"]))
        {
            return "notAllowed";
        }
        return null;
    }

    public override bool KeepsSentPayload => true;

    public override Checked CheckBundle(
        OperationCheck check,
        JsonObject bundle,
        JsonObject payload)
    {
        var pack = MatterJson.PackOf(check.Matter, bundle);
        // The comparison is against false, so a missing Settings object or an unset flag does not
        // refuse.
        if (MatterJson.Str(pack, "source") == "admin" &&
            check.Engine.Options.Settings?.AllowCustomiseInMatter == false)
        {
            return Checked.Refuse("customiseDisallowed");
        }
        // The patch must already be a JSON object here, because AsObject throws otherwise.
        var forked = Fork(
            pack,
            MatterJson.Str(bundle, "id")!,
            payload["patch"]!.AsObject());
        var merged = TryParse(forked);
        if (merged == null)
        {
            // A merge that no longer deserialises into a RulePack is refused as unknownKind.
            return Checked.Refuse("unknownKind");
        }
        var problems = RulePackChecks.Problems(merged);
        if (problems is { Count: > 0 })
        {
            // Only the first problem's path is reported, even when there are several.
            return Checked.Refuse("invalidRulePack", new()
            {
                ["path"] = problems[0].Path
            });
        }
        return SetRulePack.IdentityRefusal(
            check.Matter, bundle, forked) ?? Checked.Ok;
    }

    /// <summary>
    /// Only these three exception types become null; any other exception propagates to the caller.
    /// </summary>
    private static RulePack? TryParse(JsonObject node)
    {
        try
        {
            return JsonSerializer.Deserialize<RulePack>(
                node, BindJson.Options);
        }
        catch (Exception e) when (e is
            JsonException or InvalidOperationException or FormatException)
        {
            return null;
        }
    }

    internal static JsonObject PreviewTo(
        JsonObject from,
        string? bundleId,
        JsonNode? patch)
    {
        // A disallowed patch, or a fork that does not parse, leaves the preview on the unchanged
        // pack. RulePackChecks is not applied here.
        if (!Within(Allowed, patch))
        {
            return from;
        }
        var forked = Fork(from, bundleId!, patch!.AsObject());
        return TryParse(forked) != null ? forked : from;
    }

    internal static JsonObject Fork(
        JsonObject pack,
        string bundleId,
        JsonObject patch)
    {
        var forked = Merge(pack, patch).AsObject();
        // Only a pack that has not yet been customised is renamed and stamped. A second customise
        // of "standard~b1" keeps that id and its original customisedFrom.
        if (pack["customisedFrom"] == null)
        {
            forked["id"] = ForkId(MatterJson.Str(pack, "id")!, bundleId);
            forked["customisedFrom"] = new JsonObject
            {
                ["id"] = MatterJson.Str(pack, "id"),
                ["version"] = MatterJson.Str(pack, "version")
            };
        }
        return forked;
    }

    /// <summary>
    /// Objects merge key by key. Anything else, including arrays, is replaced by a deep copy of the
    /// patch. A JSON null in the patch stores a null value rather than removing the key.
    /// </summary>
    internal static JsonNode? Merge(JsonNode? into, JsonNode? patch) =>
        into is JsonObject o && patch is JsonObject p
            ? MergeObject(o, p)
            : patch?.DeepClone();

    private static JsonNode MergeObject(JsonObject o, JsonObject p)
    {
        // The clone leaves the caller's pack untouched, while recursion still reads from the
        // original o.
        var result = o.DeepClone().AsObject();
        foreach (var (key, value) in p)
        {
            result[key] = Merge(o[key], value);
        }
        return result;
    }

    /// <summary>
    /// Fold in the engine-derived facts (J23): the stored pack is the finalised
    /// package record's shape—a customisation's canonical-JSON sha-256 is what
    /// the export manifest records against it.
    /// </summary>
    internal static FinalisedRulePack Finalised(RulePack pack) => new()
    {
        Id = pack.Id,
        Name = pack.Name,
        Version = pack.Version,
        CustomisedFrom = pack.CustomisedFrom == null
            ? null
            : new()
            {
                Id = pack.CustomisedFrom.Id,
                Version = pack.CustomisedFrom.Version
            },
        Sha256 = pack.CustomisedFrom == null
            ? null
            : Sha256Hex.Of(Encoding.UTF8.GetBytes(CanonicalJson(
                JsonSerializer.SerializeToNode(pack, BindJson.Options))))
    };

    /// <summary>
    /// Orders object keys ordinally, drops null-valued fields and keeps array order and nulls. For
    /// example, {"b":1,"a":null,"c":[null]} becomes {"b":1,"c":[null]}.
    /// </summary>
    internal static string CanonicalJson(JsonNode? node) =>
        node switch
        {
            JsonObject o =>
                "{" + string.Join(",", o
                    .Where(f => f.Value != null)
                    .OrderBy(f => f.Key, StringComparer.Ordinal)
                    .Select(f =>
                        JsonSerializer.Serialize(f.Key, Compact) +
                        ":" + CanonicalJson(f.Value))) + "}",
            JsonArray a =>
                "[" + string.Join(",", a.Select(CanonicalJson)) + "]",
            _ => node?.ToJsonString(Compact) ?? "null"
        };

    public override void Project(
        Projection p,
        JsonObject payload)
    {
        if (p.Bundle is not { } bundle)
        {
            return;
        }
        // The fork is rebuilt from whatever pack the bundle holds at projection time. A payload
        // without an object patch changes nothing.
        if (payload["patch"] is JsonObject patch)
        {
            SetRulePack.MoveTo(
                p.Matter,
                bundle,
                Fork(
                    MatterJson.PackOf(p.Matter, bundle),
                    MatterJson.Str(bundle, "id")!,
                    patch));
        }
    }
}
