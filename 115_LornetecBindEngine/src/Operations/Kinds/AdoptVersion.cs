/*
 * Records a document version and makes it the adopted one. Check refuses a version number the
 * document already holds under a different hash. Project adds the version entry when it is new,
 * copies its page count onto the document and moves adoptedVersion. Bundle entries that follow the
 * document, having no sourceVersion of their own, are then handled in one of two ways: they are
 * pinned to the previously adopted version, or, when the engine reports catch-up, extended over
 * any pages the new version adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// Moves the adopted version of a document the library already has, adding
/// the version first if it is new. A version number that is already held with
/// a different hash is refused, and the refusal names that version.
/// </summary>
internal sealed class AdoptVersion : OperationKind<OperationPayloadsAdoptVersion>
{
    /// <summary>
    /// Refuses only when a hash is supplied, the document exists and it holds this version number
    /// under another hash; held version 2 with hash A and payload version 2 with hash B yields
    /// versionTaken with version 2.
    /// </summary>
    public override RefusalDto? Check(OperationCheck check, OperationPayloadsAdoptVersion payload)
    {
        if (payload.Sha256 is not null &&
            MatterJson.Doc(check.Matter, MatterJson.Str(check.Target, "documentId")) is { } doc &&
            MatterJson.Objects(doc, "versions").FirstOrDefault(v => MatterJson.Int(v, "version") == payload.SourceVersion) is { } held &&
            MatterJson.Str(held, "sha256") != payload.Sha256)
        {
            return new RefusalDto
            {
                ReasonKey = "versionTaken",
                Params = new Dictionary<string, object>
                {
                    ["version"] = payload.SourceVersion
                }
            };
        }

        return null;
    }

    public override void Project(Projection p, OperationPayloadsAdoptVersion payload)
    {
        if (p.Doc is not { } doc)
        {
            return;
        }

        var versions = MatterJson.Items(doc, "versions");
        // An entry already holding this number is reused, not duplicated, so its hash and format
        // stay as they were.
        if (!versions.OfType<JsonObject>().Any(v => MatterJson.Int(v, "version") == payload.SourceVersion))
        {
            var held = new JsonObject
            {
                ["version"] = payload.SourceVersion,
                ["sha256"] = payload.Sha256 ?? $"unhashed:{MatterJson.Str(p.Matter, "id")}/{MatterJson.Str(doc, "id")}@{payload.SourceVersion}"
            };

            if (Truthy(payload.Params?.GetValueOrDefault("needsPassword")))
            {
                held["encrypted"] = true;
            }

            MatterJson.Put(held, "format", payload.Format);

            versions.Add(held);
        }

        // Cannot miss, since the entry either existed or was added just above.
        var entry = versions.OfType<JsonObject>().First(v => MatterJson.Int(v, "version") == payload.SourceVersion);

        if (payload.PageCount is { } pageCount)
        {
            entry["pageCount"] = pageCount;
        }

        // Read before pageCount is overwritten below; a missing count becomes 0, which turns off
        // page extension.
        var existingPageCount = MatterJson.Int(doc, "pageCount") ?? 0;

        var catchUpApplies = p.Engine.WhileEntriesFollowed(p.Op);

        if (!catchUpApplies)
        {
            // Pins each following entry to the version adopted before this op (1 if none was set),
            // so this must run before adoptedVersion changes.
            foreach (var ie in BundleEntriesOf(p.Matter, MatterJson.Str(doc, "id")))
            {
                ie["sourceVersion"] = MatterJson.Int(doc, "adoptedVersion") ?? 1;
            }
        }

        doc["adoptedVersion"] = payload.SourceVersion;
        doc["pageCount"] = MatterJson.Int(entry, "pageCount") ?? MatterJson.Int(doc, "pageCount");

        // Only growth extends entries: 10 existing pages and a new count of 12 extend each
        // following entry from 10 to 12, while equal or fewer pages leave entries alone.
        if (catchUpApplies && existingPageCount > 0 && MatterJson.Int(doc, "pageCount") is { } newPageCount && newPageCount > existingPageCount)
        {
            foreach (var ie in BundleEntriesOf(p.Matter, MatterJson.Str(doc, "id")))
            {
                SetEntryVersion.ExtendAllPages(ie, existingPageCount, newPageCount);
            }
        }
    }

    private static IEnumerable<JsonObject> BundleEntriesOf(JsonObject a, string documentId) =>
        MatterJson.Objects(a, "bundles")
            .SelectMany(b => Tree.EntriesOf(b["root"]!.AsObject()))
            .Where(e => MatterJson.Str(e, "documentId") == documentId && e["sourceVersion"] == null);

    /// <summary>
    /// Reads a flag from the engine's arguments. Values parsed from JSON arrive
    /// as JsonElement rather than as .NET booleans, so each value kind is read
    /// on its own terms.
    /// </summary>
    internal static bool Truthy(object? value)
    {
        if (value is System.Text.Json.JsonElement e)
        {
            // A string counts as true unless empty, a number unless zero; null, objects and arrays
            // count as false.
            return e.ValueKind switch
            {
                System.Text.Json.JsonValueKind.True => true,
                System.Text.Json.JsonValueKind.False => false,
                System.Text.Json.JsonValueKind.String => e.GetString() != "",
                System.Text.Json.JsonValueKind.Number => e.GetDouble() != 0,
                _ => false,
            };
        }

        return value is true;
    }
}
