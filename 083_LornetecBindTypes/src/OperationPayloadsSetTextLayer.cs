/*
 * Carries the single mode value for an operation that switches a source's text layer, serialized
 * as the "mode" JSON property. Equality, hashing, the text form and Clone all depend only on the
 * exact type and that one nullable value.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Switch the source's text layer mode.
/// </summary>
public sealed class OperationPayloadsSetTextLayer : IEquatable<OperationPayloadsSetTextLayer>
{
    private Type EqualityContract => typeof(OperationPayloadsSetTextLayer);

    /// <summary>
    /// Required means every object initializer must assign it, but null is still an allowed value.
    /// A null Mode hashes to 0 and equals only another null Mode.
    /// </summary>
    [JsonPropertyName("mode")]
    public required OperationPayloadsSetTextLayerMode? Mode { get; init; }

    /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder input = new StringBuilder();
        input.Append("OperationPayloadsSetTextLayer");
        input.Append(" { ");
        // With Mode set to null the output reads "OperationPayloadsSetTextLayer { Mode =  }",
        // since appending a null value adds nothing between the two spaces.
        if (this.PrintMembers(input))
        {
            input.Append(' ');
        }

        input.Append('}');
        return input.ToString();
    }

    private
#nullable disable
        bool PrintMembers(StringBuilder input)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        input.Append("Mode = ");
        input.Append(this.Mode);
        return true;
    }

    public static bool operator !=(
#nullable disable
        OperationPayloadsSetTextLayer left,
        OperationPayloadsSetTextLayer right
    ) => !(left == right);

    /// <summary>
    /// Two null operands are equal through ReferenceEquals; a null left against a non-null right is
    /// not.
    /// </summary>
    public static bool operator ==(
#nullable disable
        OperationPayloadsSetTextLayer left,
        OperationPayloadsSetTextLayer right
    ) => ReferenceEquals(left, right) || left?.Equals(right) == true;

    /// <inheritdoc />
    public override int GetHashCode() =>
        EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
        + EqualityComparer<OperationPayloadsSetTextLayerMode?>.Default.GetHashCode(this.Mode);

    /// <inheritdoc />
    public override bool Equals(
#nullable disable
        object obj
    ) => this.Equals(obj as OperationPayloadsSetTextLayer);

    /// <inheritdoc />
    public
#nullable disable
        bool Equals(OperationPayloadsSetTextLayer other)
    {
        // Two instances match when both modes are null or both hold the same value. The type check
        // always passes for a non-null other, because the class is sealed.
        return ReferenceEquals(this, other)
            || (
                other is not null
                && this.EqualityContract == other.EqualityContract
                && EqualityComparer<OperationPayloadsSetTextLayerMode?>.Default.Equals(
                    this.Mode,
                    other.Mode
                )
            );
    }

    public OperationPayloadsSetTextLayer Clone() => new(original: this);

    /// <summary>
    /// Mode is a nullable value type, so the clone holds its own copy and shares no state with the
    /// original.
    /// </summary>
    [SetsRequiredMembers]
    private OperationPayloadsSetTextLayer(OperationPayloadsSetTextLayer original)
    {
        this.Mode = original.Mode;
    }

    public OperationPayloadsSetTextLayer() { }
}
