/*
 * Holds two optional integer indices, converts to a Pair only when both are present, and converts
 * implicitly from a tuple.
 */
namespace Lornetec.Xlsx.Redline.Comparison;

[Serializable]
internal readonly record struct MaybePair(int? Left, int? Right)
{
    public Pair? ToPair()
    {
        if (!Left.HasValue || !Right.HasValue)
            return null;

        return new Pair(Left.Value, Right.Value);
    }

    public static implicit operator MaybePair((int? Left, int? Right) p) => new MaybePair(p.Left, p.Right);
}
