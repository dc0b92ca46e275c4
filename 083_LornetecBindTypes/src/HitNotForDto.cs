/*
 * Holds an audience id, an audience name and a result as one immutable value that maps to JSON
 * under camelCase names and compares by value. ToString, equality, hashing and the copy
 * constructor each walk the same three members in the same order. A member added to one of them
 * must be added to all four, or equal objects will stop printing, hashing and cloning alike.
 */
namespace Lornetec.Bind.Types;

public sealed class HitNotForDto : System.IEquatable<HitNotForDto>
{
    private System.Type EqualityContract => typeof(HitNotForDto);
    /// <summary>
    /// Because this member is required, every object initializer must set it, and System.Text.Json
    /// throws when "audienceId" is missing from the input.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("audienceId")]
    public required string AudienceId { get; init; }
    [System.Text.Json.Serialization.JsonPropertyName("audienceName")]
    public required string AudienceName { get; init; }
    [System.Text.Json.Serialization.JsonPropertyName("result")]
    public required HitNotForResult Result { get; init; }
    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("HitNotForDto");
        builder.Append(" { ");
        // PrintMembers always returns true, so the space before the closing brace is always
        // written, for example HitNotForDto { AudienceId = a1, AudienceName = North, Result = ...
        // }.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of overflowing the stack when nested
        // ToString calls recurse too deeply.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("AudienceId = ");
        builder.Append((object)AudienceId);
        builder.Append(", AudienceName = ");
        builder.Append((object)AudienceName);
        builder.Append(", Result = ");
        builder.Append(Result.ToString());
        return true;
    }

    public static bool operator !=(HitNotForDto left, HitNotForDto right) => !(left == right);
    public static bool operator ==(HitNotForDto left, HitNotForDto right)
        => ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));

    public override int GetHashCode()
        => ((System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(AudienceId)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(AudienceName)) * -1521134295 + System.Collections.Generic.EqualityComparer<HitNotForResult>.Default.GetHashCode(Result);
    public override bool Equals(object? obj) => Equals(obj as HitNotForDto);
    public bool Equals(HitNotForDto? other)
        => ReferenceEquals(this, other) || (!(other is null) && this.EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<string>.Default.Equals(AudienceId, other.AudienceId) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(AudienceName, other.AudienceName) && System.Collections.Generic.EqualityComparer<HitNotForResult>.Default.Equals(Result, other.Result));
    public HitNotForDto Clone() => new HitNotForDto(this);
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private HitNotForDto(HitNotForDto original)
    {
        AudienceId = original.AudienceId;
        AudienceName = original.AudienceName;
        Result = original.Result;
    }

    public HitNotForDto()
    {
    }
}
