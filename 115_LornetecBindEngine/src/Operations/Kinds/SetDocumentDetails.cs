/*
 * Sets the title and date on the projection's current document. A field the payload leaves null
 * stays unchanged, and nothing happens when no document is in scope.
 */
namespace Lornetec.Bind.Engine.Operations.Kinds;

using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

/// <summary>Sets a document's title and date.</summary>
internal sealed class SetDocumentDetails : OperationKind<Lornetec.Bind.Types.OperationPayloadsSetDocumentDetails>
{
    /// <summary>
    /// The kind's own Name is the batch target, whatever the payload holds.
    /// </summary>
    public override string BatchTarget(OperationEngine engine, Op op, Lornetec.Bind.Types.OperationPayloadsSetDocumentDetails payload) => Name;

    public override void Project(Projection p, Lornetec.Bind.Types.OperationPayloadsSetDocumentDetails payload)
    {
        if (p.Doc is not { } doc) return;
        if (payload.Title is not null) doc["title"] = payload.Title;
        if (payload.Date is not null) doc["date"] = payload.Date;
    }
}
