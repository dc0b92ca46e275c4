/*
 * Wires each operation message on the bridge router to an OperationEngine built for the session
 * that message addresses. Each in-matter route receives its typed request, passes the relevant
 * fields to one engine method and returns that method's DTO. The close-batch route is a command
 * with no result. The options given to Register are captured by the local factory, so every engine
 * built here shares them.
 */
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// Registers the operation handlers on the router. Each handler runs the
/// <see cref="OperationEngine"/> against the addressed matter.
/// </summary>
internal static class OperationHandlers
{
    public static void Register(BindBridgeRouter router, OperationsOptions options)
    {
        // A fresh engine is obtained on every call. The cast means a session that is not a
        // MatterSession throws InvalidCastException before any engine work starts.
        OperationEngine Engine(IMatterSession session) => OperationEngine.For((MatterSession)session, options);

        router.HandleInMatter<JsonObject, OperationResultDto>(
            "op.submit", (session, request, _, _) => Engine(session).Submit(request));
        router.HandleInMatter<JsonObject, PolicyCheckDto>(
            "op.canApply", (session, request, _, _) => Engine(session).CanApply(request));
        router.HandleInMatter<OpTransitionRequest, OperationResultDto>(
            "op.transition", (session, request, _, _) => Engine(session).TransitionById(request.OperationId, request.Transition));
        router.HandleInMatter<BulkTransitionDto, OperationResultDto>(
            "op.bulk", (session, request, _, _) => Engine(session).Bulk(request));
        router.HandleInMatter<OpUndoRequest, OperationResultDto>(
            "op.undo", (session, request, _, _) => Engine(session).Undo(request.Scope));
        router.HandleInMatter<OpRedoRequest, OperationResultDto>(
            "op.redo", (session, request, _, _) => Engine(session).Redo(request.Scope));
        // A missing Reach is passed to UndoDecision as null. Otherwise it is converted with
        // MatterJson.Node and read as a JsonObject, and AsObject throws if the resulting node is
        // not an object.
        router.HandleInMatter<RedactionUndoDecisionRequest, OperationResultDto>(
            "redaction.undoDecision", (session, request, _, _) =>
                Engine(session).UndoDecision(request.Reach is null ? null : MatterJson.Node<Reach>(request.Reach).AsObject()));
        router.HandleCommand<object>(
            "op.closeBatch", (session, _, _) =>
            {
                // Commands can arrive without a session, and in that case closing batches is
                // skipped silently rather than failing.
                if (session is not null)
                {
                    Engine(session).CloseBatches();
                }
            });
    }
}
