using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// `sortSection` — orders a section's children by title or by the owning
/// document's date, comparing keys by locale. Equal keys keep their order.
/// </summary>
internal sealed class SortSection : OperationKind<OperationPayloadsSortSection>
{
    public override void Project(Projection p, OperationPayloadsSortSection payload)
    {
        if (p.Bundle != null &&
            Tree.FindSection(p.Bundle["root"]!.AsObject(), payload.SectionId) is { } section)
        {
            var children = Tree.Children(section);
            // ToList materialises the sorted copy first, because the query reads children lazily
            // and clearing first would leave nothing to sort.
            var keyed = children
                .OfType<JsonObject>()
                .OrderBy(n => Key(n, payload.By, p.Matter), Comparer<string>.Create(MatterJson.LocaleCompare))
                .ToList();
            // A JsonNode can have only one parent, so clearing detaches the children before they
            // are added back in order.
            children.Clear();
            foreach (var k in keyed) children.Add(k);
        }
    }

    /// <summary>
    /// The key sorted by. A section uses its own title. When sorting by date, a
    /// document child uses its owning document's date. Otherwise it uses its own
    /// title, or failing that the owning document's title. A missing value keys ''.
    /// </summary>
    private static string Key(JsonObject node, OperationPayloadsSortSectionBy by, JsonObject matter)
    {
        // Sections key by title even in a date sort, so their titles compare against date strings.
        if (Tree.IsSection(node)) return MatterJson.Str(node, "title") ?? "";
        if (by == OperationPayloadsSortSectionBy.Date)
            return MatterJson.Doc(matter, MatterJson.Str(node, "documentId")) is { } doc
                ? MatterJson.Str(doc, "date") ?? ""
                : "";
        return MatterJson.Str(node, "title")
            ?? (MatterJson.Doc(matter, MatterJson.Str(node, "documentId")) is { } owner
                ? MatterJson.Str(owner, "title")
                : null)
            ?? "";
    }
}
