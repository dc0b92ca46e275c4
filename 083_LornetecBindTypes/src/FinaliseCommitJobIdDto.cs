/*
 * The commit-result case that carries a job id, read and written under the JSON name "jobId". The
 * string is set once through the required init accessor and kept in a readonly field. Equality,
 * hashing and ToString all read that field and chain to FinaliseCommitDto first, so the runtime
 * type takes part in each.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

using System.Linq;
                            #nullable disable warnings
namespace Lornetec.Bind.Types;

public sealed record FinaliseCommitJobIdDto : FinaliseCommitDto, global::System.IEquatable<FinaliseCommitJobIdDto>
{
    private readonly global::System.String jobId;

    protected override global::System.Type EqualityContract
    {
        get
        {
            return typeof(FinaliseCommitJobIdDto);
        }
    }
    [global::System.Text.Json.Serialization.JsonPropertyName("jobId")]
    public required global::System.String JobId
    {
        get
        {
            return jobId;
        }
        init
        {
            jobId = value;
        }
    }

    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("FinaliseCommitJobIdDto");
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
        // The base prints nothing and returns false, so no comma comes before "JobId = ". A job id
        // of abc gives FinaliseCommitJobIdDto { JobId = abc }.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("JobId = ");
        builder.Append((object) this.JobId);
        return true;
    }

    public override int GetHashCode()
    {
        // Folds the type's hash together with the job id's hash; a null jobId adds 0 through the
        // default comparer.
        return global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.GetHashCode(this.jobId);
    }

    public bool Equals(FinaliseCommitJobIdDto other)
    {
        // The base call checks that other is non-null and of the same type before other.jobId is
        // read, so a null other returns false without a dereference.
        return (object) this == (object) other || base.Equals((FinaliseCommitDto)(object) other) && global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(this.jobId, other.jobId);
    }

    /// <summary>
    /// SetsRequiredMembers lets this copy constructor stand in for the required JobId initialiser;
    /// it copies jobId as is.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private FinaliseCommitJobIdDto(FinaliseCommitJobIdDto original) : base((FinaliseCommitDto)(object) original)
    {
        this.jobId = original.jobId;
    }

    public FinaliseCommitJobIdDto()
    {
    }
}
