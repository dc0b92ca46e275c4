using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>The vocabulary the verbs speak about a matter held as JsonNode. Typed values
/// read and write through <see cref="SnapshotJson"/>.</summary>
internal static class MatterJson
{
    /// <summary>
    /// Keyed weakly by the library array itself, so an index lives and dies with that array and a
    /// replaced array starts afresh. The array can change after its index was built, so entries may
    /// be stale.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<JsonArray, Dictionary<string, JsonObject>>
        byId = new();

    /// <summary>The content now: the unlocked text's fingerprint when the document
    /// holds one, else the original's.</summary>
    public static string? ContentHash(JsonObject version) =>
        (version["unlocked"] is JsonObject u ? Str(u, "sha256") : null)
        ?? Str(version, "sha256");

    // ---- the generic readers of the JsonNode shapes this system holds ----

    public static string? Str(this JsonNode? node, string key) =>
        node is JsonObject o && o[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    public static int? Int(this JsonNode? node, string key)
    {
        if (node is not JsonObject o || o[key] is not JsonValue v) return null;
        if (v.TryGetValue<int>(out var i)) return i;
        // A number with a fraction truncates toward zero: 3.9 reads as 3, and -2.5 as -2.
        return v.TryGetValue<double>(out var d) ? (int)d : null;
    }

    public static bool Bool(this JsonNode? node, string key) =>
        node is JsonObject o && o[key] is JsonValue v && v.TryGetValue<bool>(out var b) && b;

    /// <summary>
    /// Unlike Objects, a missing or non-array field throws rather than reading as empty.
    /// </summary>
    public static JsonArray Items(this JsonNode node, string key) =>
        node[key] as JsonArray ?? throw new InvalidOperationException($"no {key} array");

    public static IEnumerable<JsonObject> Objects(this JsonNode node, string key) =>
        node[key] is JsonArray a ? a.OfType<JsonObject>() : [];

    /// <summary>A null removes rather than assigns: the record drops the field.</summary>
    public static void Put(this JsonObject o, string key, JsonNode? value)
    {
        if (value is null) o.Remove(key);
        else o[key] = value;
    }

    // ---- typed values to and from JSON ----

    public static JsonNode? Node<T>(T value) => JsonSerializer.SerializeToNode(value, SnapshotJson.Options);

    public static T Read<T>(JsonNode node) =>
        node.Deserialize<T>(SnapshotJson.Options) is { } v ? v : throw new InvalidOperationException($"null {typeof(T).Name}");

    /// <summary>
    /// Assumes the options write this enum as a string, since GetValue&lt;string&gt; throws
    /// otherwise.
    /// </summary>
    public static string Wire<TEnum>(TEnum value) where TEnum : struct, Enum =>
        JsonSerializer.SerializeToNode(value, SnapshotJson.Options)!.GetValue<string>();

    /// <summary>Parse a wire value into the record's enum.</summary>
    public static TEnum Enum<TEnum>(string wire) where TEnum : struct, Enum =>
        JsonSerializer.Deserialize<TEnum>(JsonSerializer.Serialize(wire), SnapshotJson.Options);

    // ---- the structure ----

    /// <summary>The bundle with an id, or null when the matter holds none.</summary>
    public static JsonObject? Bundle(JsonObject m, string id) => m.Objects("bundles").FirstOrDefault(b => b.Str("id") == id);

    /// <summary>The page count recorded at a version (the adopted one when none is given),
    /// else the document's own count, else 0.</summary>
    public static int Pages(JsonObject doc, int? version)
    {
        // With no version given, the adopted one is looked up. A version record without a count
        // falls back to the document's.
        int? at = doc.Objects("versions").FirstOrDefault(v => v.Int("version") == (version ?? doc.Int("adoptedVersion")))?.Int("pageCount");
        return at ?? doc.Int("pageCount") ?? 0;
    }

    /// <summary>Remember the document's page count where its adopted version is recorded, so
    /// that count stays readable once a newer version supersedes it. A no-op once a count is kept.</summary>
    public static void RecordAdoptedPages(JsonObject doc)
    {
        // Copied only when the document's count is positive and the version has no count or a JSON
        // null one. An existing count is never overwritten.
        if (doc.Objects("versions").FirstOrDefault(v => v.Int("version") == doc.Int("adoptedVersion")) is { } v
            && v["pageCount"] is null && doc.Int("pageCount") is > 0 and var n)
            v["pageCount"] = n;
    }

    /// <summary>By the library's memoised id index first, checked against the library it was
    /// taken from; otherwise a scan, which refreshes the index when it finds the document.</summary>
    public static JsonObject? Doc(JsonObject m, string? id)
    {
        if (id is null || m["library"] is not JsonArray lib) return null;
        // An indexed hit counts only while it still sits in this library under this id. A removed
        // or renamed document falls through to the scan.
        if (byId.GetValue(lib, IndexById).TryGetValue(id, out var byKey) && byKey.Parent == lib && byKey.Str("id") == id) return byKey;
        var found = lib.OfType<JsonObject>().FirstOrDefault(d => d.Str("id") == id);
        // Rebuilt only when the scan finds the document, so a miss for an absent id rescans every
        // time but leaves the index alone.
        if (found is not null) byId.AddOrUpdate(lib, IndexById(lib));
        return found;
    }

    internal static Dictionary<string, JsonObject> IndexById(JsonArray library)
    {
        var byValue = new Dictionary<string, JsonObject>(StringComparer.Ordinal);
        foreach (var d in library.OfType<JsonObject>())
            if (d.Str("id") is { } i) byValue.TryAdd(i, d);
        return byValue;
    }

    /// <summary>The rule pack a bundle is on; throws when the matter doesn't hold it.</summary>
    public static JsonObject PackOf(JsonObject m, JsonObject bundle) =>
        m.Objects("rulePacks").FirstOrDefault(p => p.Str("id") == bundle.Str("rulePackId"))
        ?? throw new InvalidOperationException($"bundle {bundle.Str("id")} is on rule pack {bundle.Str("rulePackId")}, which the matter doesn't hold");

    /// <summary>A bundle's standing: its final supplements in order; the last is its result.</summary>
    public static JsonObject? LatestFinal(JsonObject bundle) => bundle.Objects("finals").LastOrDefault();

    /// <summary>The version an entry stands as: pinned, or the document's adopted version.</summary>
    public static int? VersionOf(JsonObject m, JsonObject entry) =>
        entry.Int("sourceVersion") ?? Doc(m, entry.Str("documentId"))?.Int("adoptedVersion");

    /// <summary>Whether an entry has been carried onto a final of its bundle: it was added for
    /// a final no later than the latest one.</summary>
    public static bool FinalisedEntry(JsonObject bundle, JsonObject entry) =>
        LatestFinal(bundle) is { } latest
        && (entry.Int("addedForFinal") ?? 1) <= latest.Int("number") is true;

    /// <summary>The snapshot sorts document ids by a locale compare — culture-invariant here.</summary>
    public static int LocaleCompare(string a, string b) => string.Compare(a, b, CultureInfo.InvariantCulture, CompareOptions.None);

    /// <summary>Timestamps the matter wrote — invariant: the matter crosses a machine
    /// boundary, and its writer's culture must not decide how it reads.</summary>
    public static string IsoNow(DateTimeOffset now) =>
        now.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
}
