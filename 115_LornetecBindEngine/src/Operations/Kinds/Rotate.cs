using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// Rotate a page in the view. All rotations share one batch target, the kind's name.
/// </summary>
internal sealed class Rotate : OperationKind<OperationPayloadsRotate>
{
    /// <summary>
    /// Every rotation, on any page or document, shares the same target.
    /// </summary>
    public override string BatchTarget(OperationEngine engine, Op op, OperationPayloadsRotate payload) => Name;
}
