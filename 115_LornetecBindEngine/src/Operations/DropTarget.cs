namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// Record equality compares Kind and Id, so separate instances can be equal.
/// </summary>
internal sealed record DropTarget(DropKind Kind, string Id)
{
    /// <summary>Convenience target: drop after the final block.</summary>
    public static readonly DropTarget End = new(DropKind.End, "");
}
