/*
 * Turns matter JSON into the three numbering inputs and runs TreeNumbering over them. Library
 * documents become NumberingDocuments, and the bundle is read into a NumberingBundle whose root
 * Root rebuilds recursively. The pack is read as a RulePack. Before numbering, the bundle's
 * recorded series starts are replaced by ReferenceStarts.Effective, computed from those starts and
 * the pack's identifier series.
 */
using System.Text.Json.Nodes;

using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Engine.Operations.Kinds;

using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>Reads numbering from a bundle JSON under the pack's policy:
/// one numbering pass over the library, the bundle and the pack.</summary>
internal static class PolicyInputs
{
    public static NumberingDto NumberingOf(JsonObject m, JsonObject bundle)
    {
        // Missing titles become empty and missing page counts 0. Versions without a number are
        // skipped, and for a repeated version number the first object's page count wins.
        var lib = new NumberingLibrary(MatterJson.Objects(m, "library").Select(d =>
            new NumberingDocument(MatterJson.Str(d, "id"), MatterJson.Str(d, "title") ?? "", MatterJson.Int(d, "pageCount") ?? 0,
                MatterJson.Str(d, "date"))
            {
                VersionPages = MatterJson.Objects(d, "versions").Where(v => MatterJson.Int(v, "version") != null)
                    .GroupBy(v => MatterJson.Int(v, "version") ?? 0)
                    .ToDictionary(g => g.Key,
                        g => MatterJson.Int(g.First(), "pageCount").Value),
            }));
        var pack = MatterJson.PackOf(m, bundle);
        var nb = Bundle(bundle);
        // The with copy swaps only Starts; the recorded starts, possibly null, feed the effective
        // ones.
        var nb2 = nb with
        {
            Starts = ReferenceStarts.Effective(m, nb.Starts, MatterJson.Read<RulePack>(pack).IdentifierSeries),
        };
        return TreeNumbering.NumberingOf(lib, nb2, Pack(pack));
    }

    /// <summary>A matter pack as the numbering's input.</summary>
    public static NumberingPack Pack(JsonObject pack) => NumberingPack.From(MatterJson.Read<RulePack>(pack));

    /// <summary>Reads the bundle: root as a section, the revision kind,
    /// finals and recorded series starts. Missing values stay null.</summary>
    private static NumberingBundle Bundle(JsonObject bundle)
    {
        var b = new NumberingBundle(MatterJson.Str(bundle, "id"),
            MatterJson.Enum<BundleState>(MatterJson.Str(bundle, "state")),
            Root(bundle["root"]!.AsObject()))
        {
            // An absent revisionKind stays null instead of being parsed.
            RevisionKind = MatterJson.Str(bundle, "revisionKind") is { } rk
            ? MatterJson.Enum<RevisionKind>(rk) : null,
            Finals = MatterJson.Objects(bundle, "finals").Select(
            i => ViewMatter.FinalOf(MatterJson.Read<Final>(i))).ToList(),
            // the recorded series starts; absent stays null
            Starts = bundle["details"]?["series"] is JsonArray a
            ? MatterJson.Read<List<SeriesStart>>(a) : null,
        };
        return b;
    }

    /// <summary>
    /// Recursive: section children become BundleSections, other objects become BundleEntry values,
    /// and children that are not objects are dropped by OfType.
    /// </summary>
    private static BundleSection Root(JsonObject a) => new(MatterJson.Str(a, "id"), MatterJson.Str(a, "title") ?? "",
        Tree.Children(a).OfType<JsonObject>().Select(c =>
        Tree.IsSection(c) ? (BundleNode)Root(c) : new BundleEntry(MatterJson.Str(c, "id"), MatterJson.Enum<EntryState>(MatterJson.Str(c, "state")))
        {
            // Optional entry fields stay null when absent; pageSelection is read only when it is a
            // JSON array.
            Party = MatterJson.Str(c, "party"),
            DocumentId = MatterJson.Str(c, "documentId"),
            SourceVersion = MatterJson.Int(c, "sourceVersion"),
            Title = MatterJson.Str(c, "title"),
            PageSelection = c["pageSelection"] is JsonArray ps ? MatterJson.Read<List<int>>(ps) : null,
            RemovalKind = MatterJson.Str(c, "removalKind") is { } rk ? MatterJson.Enum<RemovalKind>(rk) : null,
            AddedForFinal = MatterJson.Int(c, "addedForFinal"),
            Fills = MatterJson.Str(c, "fills"),
        }).ToList())
    { Party = MatterJson.Str(a, "party") };
}
