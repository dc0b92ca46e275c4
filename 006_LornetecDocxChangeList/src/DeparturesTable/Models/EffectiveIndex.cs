namespace Lornetec.Docx.ChangeList.DeparturesTable.Models;

/// <summary>
///     Orders a departure within one comparison: identifies the clause or fragment, where it came from, and by which file
///     of the comparison (counting the base as zero).
///     <para>
///         Ordering is by <see cref="OriginVersion"/>, then <see cref="ClauseIndex"/>, then <see cref="RelativePath"/>
///         (ordinal).
///     </para>
/// </summary>
public readonly record struct EffectiveIndex(int ClauseIndex, int OriginVersion, string RelativePath = "")
    : IComparable<EffectiveIndex>
{
    public int CompareTo(EffectiveIndex other)
    {
        // OriginVersion is compared first, so every base entry (version 0) sorts before any entry
        // from an edited file, whatever its clause index.
        var byOrigin = OriginVersion.CompareTo(other.OriginVersion);
        if (byOrigin != 0)
        {
            return byOrigin;
        }

        var byClause = ClauseIndex.CompareTo(other.ClauseIndex);
        // Ordinal comparison keeps the order independent of culture. The empty default path sorts
        // before any non-empty path with the same version and clause.
        return byClause != 0 ? byClause : string.CompareOrdinal(RelativePath, other.RelativePath);
    }

    public static bool operator <(EffectiveIndex left, EffectiveIndex right) => left.CompareTo(right) < 0;

    public static bool operator <=(EffectiveIndex left, EffectiveIndex right) => left.CompareTo(right) <= 0;

    public static bool operator >(EffectiveIndex left, EffectiveIndex right) => left.CompareTo(right) > 0;

    public static bool operator >=(EffectiveIndex left, EffectiveIndex right) => left.CompareTo(right) >= 0;
}
