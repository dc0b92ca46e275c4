/*
 * Abstract base for a commit result that takes one of two shapes: a job id or a list of refusals.
 * The attributes pair each concrete subtype with a JSON property name for the converter named
 * here. Equality and hashing rest only on EqualityContract, so two base-level instances match
 * exactly when their runtime types match. Subtypes add their own field checks on top and build
 * ToString through PrintMembers.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

using System.Linq;
                            #nullable disable warnings
namespace Lornetec.Bind.Types;

[JsonConverter(typeof(JsonUnionConverter<FinaliseCommitDto>))]
[JsonUnionCase(typeof(FinaliseCommitJobIdDto), Property = "jobId")]
[JsonUnionCase(typeof(FinaliseCommitRefusedDto), Property = "refused")]
public abstract record FinaliseCommitDto : global::System.IEquatable<FinaliseCommitDto>
{
    protected virtual global::System.Type EqualityContract
    {
        get
        {
            return typeof(FinaliseCommitDto);
        }
    }

    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("FinaliseCommitDto");
        builder.Append(" { ");
        if (this.PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }
    protected virtual global::System.Boolean PrintMembers(global::System.Text.StringBuilder builder)
    {
        // Returns false because the base has no members of its own, so a subtype's PrintMembers
        // writes no leading comma.
        return false;
    }

    public override int GetHashCode()
    {
        return global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract);
    }

    public virtual bool Equals(FinaliseCommitDto other)
    {
        // True for the same reference, or for a non-null other with the same EqualityContract;
        // instances of different subtypes are unequal here.
        return (object) this == (object) other || (object) other != (object) null && this.EqualityContract == other.EqualityContract;
    }

    protected FinaliseCommitDto(FinaliseCommitDto original)
    {
    }

    protected FinaliseCommitDto()
    {
    }
}
