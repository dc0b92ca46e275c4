/*
 * Three operation kinds that each set one field on a section or an entry found by id. Each reports
 * that id as its BatchTarget. Each projects by writing the value when the node is found and does
 * nothing otherwise. The title is assigned directly, while the party goes through MatterJson.Put.
 */
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

internal sealed class SetSectionTitle : OperationKind<OperationPayloadsSetSectionTitle> {
    public override string? BatchTarget(OperationEngine engine, Op op, OperationPayloadsSetSectionTitle payload)
        => payload.SectionId;

    public override void Project(Projection p, OperationPayloadsSetSectionTitle payload) {
        // With no bundle or an id that does not resolve, nothing changes and nothing is refused.
        if (p.Bundle is { } b && Tree.FindSection(b["root"]!.AsObject(), payload.SectionId) is { } node)
            node["title"] = payload.Title;
    }
}

internal sealed class SetSectionParty : OperationKind<OperationPayloadsSetSectionParty> {
    public override string? BatchTarget(OperationEngine engine, Op op, OperationPayloadsSetSectionParty payload)
        => payload.SectionId;

    public override void Project(Projection p, OperationPayloadsSetSectionParty payload) {
        if (p.Bundle is { } b && Tree.FindSection(b["root"]!.AsObject(), payload.SectionId) is { } node)
            MatterJson.Put(node, "party", payload.Side);
    }
}

internal sealed class SetEntryParty : OperationKind<OperationPayloadsSetEntryParty> {
    public override string? BatchTarget(OperationEngine engine, Op op, OperationPayloadsSetEntryParty payload)
        => payload.EntryId;

    public override void Project(Projection p, OperationPayloadsSetEntryParty payload) {
        // Mirrors SetSectionParty but looks the id up with Tree.FindEntry instead of
        // Tree.FindSection.
        if (p.Bundle is { } b && Tree.FindEntry(b["root"]!.AsObject(), payload.EntryId) is { } node)
            MatterJson.Put(node, "party", payload.Side);
    }
}
