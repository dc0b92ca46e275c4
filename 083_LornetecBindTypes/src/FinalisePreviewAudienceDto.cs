/*
 * An audience entry made of a required id and a required name, both written under the same JSON
 * names and set once through init accessors. Written as a class with record-style members:
 * equality compares the type, then id, then name; == and != go through Equals; GetHashCode folds
 * the same three values; and CopyWith returns a field-for-field copy.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

using System.Linq;
                            #nullable disable warnings
namespace Lornetec.Bind.Types;

public sealed class FinalisePreviewAudienceDto : global::System.IEquatable<FinalisePreviewAudienceDto>
{
    private readonly global::System.String id;
    private readonly global::System.String name;
    private global::System.Type EqualityContract
    {
        get
        {
            return typeof(FinalisePreviewAudienceDto);
        }
    }
    /// <summary>
    /// Marked required, so object initialisers must set Id; deserialisation likewise expects an
    /// "id" value.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("id")]
    public required global::System.String Id
    {
        get
        {
            return id;
        }
        init
        {
            id = value;
        }
    }
    [global::System.Text.Json.Serialization.JsonPropertyName("name")]
    public required global::System.String Name
    {
        get
        {
            return name;
        }
        init
        {
            name = value;
        }
    }

    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("FinalisePreviewAudienceDto");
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
        // Id and Name are written.
        global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Id = ");
        builder.Append((object) this.Id);
        builder.Append(", Name = ");
        builder.Append((object) this.Name);
        return true;
    }

    public static bool operator != (FinalisePreviewAudienceDto left, FinalisePreviewAudienceDto right)
    {
        return !(left == right);
    }
    public static bool operator == (FinalisePreviewAudienceDto left, FinalisePreviewAudienceDto right)
    {
        // A null left equals only a null right; otherwise Equals checks right, including for null.
        return (object) left == (object) right || (object) left != (object) null && left.Equals((FinalisePreviewAudienceDto)(FinalisePreviewAudienceDto) right);
    }

    public override int GetHashCode()
    {
        // Combines the type hash with the id hash, then folds in the name hash the same way; a
        // null id or name adds 0.
        return (global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.GetHashCode(this.id)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.GetHashCode(this.name);
    }

    public override bool Equals(object obj)
    {
        // Any obj that is not a FinalisePreviewAudienceDto becomes null through as and so compares
        // unequal.
        return this.Equals(obj as FinalisePreviewAudienceDto);
    }

    public bool Equals(FinalisePreviewAudienceDto other)
    {
        // Both strings are compared ordinally through the default comparer, so ids that differ
        // only in case are unequal.
        return (object) this == (object) other || (object) other != (object) null && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(this.id, other.id) && global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(this.name, other.name);
    }

    public FinalisePreviewAudienceDto CopyWith()
    {
        // Returns an equal but separate instance, since both fields are strings copied by
        // reference.
        return new FinalisePreviewAudienceDto(this);
    }

    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private FinalisePreviewAudienceDto(FinalisePreviewAudienceDto original)
    {
        this.id = original.id;
        this.name = original.name;
    }

    public FinalisePreviewAudienceDto()
    {
    }
}
