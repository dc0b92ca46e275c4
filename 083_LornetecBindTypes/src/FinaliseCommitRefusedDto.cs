/*
 * The commit-result case that carries a list of refusals, read and written under the JSON name
 * "refused". The list is set once through the required init accessor and kept by reference in a
 * readonly field. Equality, hashing and ToString chain to FinaliseCommitDto first, so the runtime
 * type always takes part, and then work on that list reference.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

using System.Linq;
                            #nullable disable warnings
namespace Lornetec.Bind.Types;

public sealed record FinaliseCommitRefusedDto : FinaliseCommitDto, global::System.IEquatable<FinaliseCommitRefusedDto>
{
    private readonly global::System.Collections.Generic.IReadOnlyList<RefusalDto> refused;

    protected override global::System.Type EqualityContract
    {
        get
        {
            return typeof(FinaliseCommitRefusedDto);
        }
    }
    [global::System.Text.Json.Serialization.JsonPropertyName("refused")]
    public required global::System.Collections.Generic.IReadOnlyList<RefusalDto> Refused
    {
        get
        {
            return refused;
        }
        init
        {
            refused = value;
        }
    }

    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("FinaliseCommitRefusedDto");
        builder.Append(" { ");
        if (this.PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }
    protected override global::System.Boolean PrintMembers(global::System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("Refused = ");
        // Appends the list's own ToString result, which for a List<T> is its type name rather than
        // its elements.
        builder.Append(Refused);
        return true;
    }

    public override int GetHashCode()
    {
        // The default comparer uses the list's own GetHashCode; for a List<T> that hash is per
        // instance, so two separate lists holding the same refusals usually hash apart.
        return global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<RefusalDto>>.Default.GetHashCode(this.refused);
    }

    public bool Equals(FinaliseCommitRefusedDto other)
    {
        // The lists are compared with the list's own Equals. For a List<T> that means identity, so
        // equal contents held in separate lists give false.
        return (object) this == (object) other || base.Equals((FinaliseCommitDto)(object) other) && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<RefusalDto>>.Default.Equals(this.refused, other.refused);
    }

    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private FinaliseCommitRefusedDto(FinaliseCommitRefusedDto original) : base((FinaliseCommitDto)(object) original)
    {
        // The copy points at the same list instance; no new list is built.
        this.refused = original.refused;
    }

    public FinaliseCommitRefusedDto()
    {
    }
}
