/*
 * Projects an add-terms operation onto the matter's terms. Each payload text becomes an object
 * holding its origin, its author and time, its redaction set and an optional use. The author and
 * time come from the op's first history entry. With no history they fall back to the engine's
 * actor and an empty time. With no payload set, the matter's default set is used.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

internal sealed class AddMatterTerms : OperationKind<OperationPayloadsAddMatterTerms>
{
    public override void Project(Projection p, OperationPayloadsAddMatterTerms payload)
    {
        var matter = p.Matter;
        var made = p.Op.History.FirstOrDefault();
        var terms = MatterJson.Items(matter, "terms");
        foreach (var text in payload.Terms)
        {
            var term = new JsonObject
            {
                ["text"] = text, ["origin"] = MatterJson.Wire<OperationPayloadsAddMatterTermsOrigin>(payload.Origin),
                ["addedBy"] = made?.Actor ?? p.Engine.Options.Actor, ["addedAt"] = made?.At ?? "",
            };
            MatterJson.Put(term, "redactionSetId", payload.RedactionSetId ?? MatterJson.Str(matter, "defaultRedactionSetId"));
            MatterJson.Put(term, "use", payload.Use != null ? MatterJson.Wire(payload.Use.Value) : (string?)null);
            // Terms match on exact text. A match is replaced only when it is notPersonal and the
            // new use differs, a missing use included. Otherwise the stored term stays.
            var existing = terms.OfType<JsonObject>().FirstOrDefault(t => MatterJson.Str(t, "text") == text);
            if (existing == null) terms.Add(term);
            else if (MatterJson.Str(existing, "use") == "notPersonal" && payload.Use != MatterTermUse.NotPersonal)
                terms[terms.IndexOf(existing)] = term;
        }
    }
}
