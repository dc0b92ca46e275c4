/*
 * Request body for finalising a commit. It holds a required bundle id, an optional note and an
 * optional list of acknowledged validation issues, each set once through init accessors. The note
 * and the list are left out of the JSON when null. The class carries record-style members:
 * equality over all three fields, == and != routed through Equals, a ToString that lists the
 * fields, and CopyWith, which returns a field-for-field copy that shares the same list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

using System.Linq;
                            #nullable disable warnings
namespace Lornetec.Bind.Types;

public sealed class FinaliseCommitRequest : global::System.IEquatable<FinaliseCommitRequest>
{
    private readonly global::System.String bundleId;
    private readonly global::System.String note;
    private readonly global::System.Collections.Generic.IReadOnlyList<ValidationIssueDto> acknowledged;
    private global::System.Type EqualityContract
    {
        get
        {
            return typeof(FinaliseCommitRequest);
        }
    }
    [global::System.Text.Json.Serialization.JsonPropertyName("bundleId")]
    public required global::System.String BundleId
    {
        get
        {
            return bundleId;
        }
        init
        {
            bundleId = value;
        }
    }
    /// <summary>
    /// When Note is null, the "note" property is left out on write instead of being written as
    /// null; Acknowledged is handled the same way.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    [global::System.Text.Json.Serialization.JsonPropertyName("note")]
    public global::System.String Note
    {
        get
        {
            return note;
        }
        init
        {
            note = value;
        }
    }
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    [global::System.Text.Json.Serialization.JsonPropertyName("acknowledged")]
    public global::System.Collections.Generic.IReadOnlyList<ValidationIssueDto> Acknowledged
    {
        get
        {
            return acknowledged;
        }
        init
        {
            acknowledged = value;
        }
    }

    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("FinaliseCommitRequest");
        builder.Append(" { ");
        if (this.PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }
    private bool PrintMembers(global::System.Text.StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when the stack is close to exhausted, before
        // any members are printed.
        global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("BundleId = ");
        builder.Append((object) this.BundleId);
        builder.Append(", Note = ");
        builder.Append((object) this.Note);
        builder.Append(", Acknowledged = ");
        // Appends the list's ToString result; for a List<T> this is its type name, not the issues
        // it holds.
        builder.Append(Acknowledged);
        return true;
    }

    public static bool operator != (FinaliseCommitRequest left, FinaliseCommitRequest right)
    {
        return !(left == right);
    }
    public static bool operator == (FinaliseCommitRequest left, FinaliseCommitRequest right)
    {
        // A null left equals only a null right; for a non-null left, Equals handles a null right
        // and returns false.
        return (object) left == (object) right || (object) left != (object) null && left.Equals((FinaliseCommitRequest)(FinaliseCommitRequest) right);
    }

    public override int GetHashCode()
    {
        // Folds the hashes in the order type, bundleId, note, acknowledged, multiplying the
        // running value before each addition; null fields add 0.
        return ((global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.GetHashCode(this.bundleId)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.GetHashCode(this.note)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<ValidationIssueDto>>.Default.GetHashCode(this.acknowledged);
    }

    public override bool Equals(object obj)
    {
        // An obj that is null or of another type becomes null through as, and Equals(null) then
        // returns false.
        return this.Equals(obj as FinaliseCommitRequest);
    }

    public bool Equals(FinaliseCommitRequest other)
    {
        // Compares bundleId, then note, then acknowledged, stopping at the first difference. The
        // list uses its own Equals, which for a List<T> is reference identity.
        return (object) this == (object) other || (object) other != (object) null && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(this.bundleId, other.bundleId) && global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(this.note, other.note) && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<ValidationIssueDto>>.Default.Equals(this.acknowledged, other.acknowledged);
    }

    public FinaliseCommitRequest CopyWith()
    {
        // Takes no arguments, so the result equals this instance but is a separate object that
        // shares the same acknowledged list.
        return new FinaliseCommitRequest(this);
    }

    /// <summary>
    /// SetsRequiredMembers allows this private constructor without a BundleId initialiser, since
    /// the value is copied from original.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private FinaliseCommitRequest(FinaliseCommitRequest original)
    {
        this.bundleId = original.bundleId;
        this.note = original.note;
        this.acknowledged = original.acknowledged;
    }

    public FinaliseCommitRequest()
    {
    }
}
