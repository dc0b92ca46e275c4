/*
 * Nodes get numeric identities from a shared atomic counter, and record copies keep the original's
 * identity instead of drawing a new one.
 */
using System.Threading;

namespace Lornetec.Docx.Layout.Model;

public readonly record struct NodeId(long Value)
{
    private static long counter;
    public static NodeId None => default;
    /// <summary>
    /// The counter starts at zero, so the first id issued is 1 and None (0) is never handed out by
    /// early calls.
    /// </summary>
    public static NodeId New() => new(Interlocked.Increment(ref counter));
    public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

public abstract record Node
{
    protected Node()
    {
        Identity = NodeId.New();
        SourcePath = string.Empty;
    }

    /// <summary>
    /// Expressions using `with` go through this constructor, so a modified copy shares its source's
    /// identity.
    /// </summary>
    protected Node(Node original)
    {
        Identity = original.Identity;
        SourcePath = original.SourcePath;
    }

    public NodeId Identity { get; init; }
    public string SourcePath { get; init; }
}
