/*
 * Holds a JSON-mapped value made of a required parent id and title, plus an optional index and
 * numbering string. The properties are init-only, so an instance is fixed once built, whether by
 * an object initializer, by System.Text.Json or by Clone. ToString, hashing, equality and copying
 * each read all four members, so they stay consistent only if a new property is added to each of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Lornetec.Bind.Types
{
    public sealed class OperationPayloadsAddSection : IEquatable<OperationPayloadsAddSection>
    {
        /// <summary>
        /// Constant typeof of this sealed class. Comparing it in Equals therefore never rejects a
        /// non-null other of this type.
        /// </summary>
        Type EqualityContract => typeof(OperationPayloadsAddSection);

        /// <summary>
        /// Required: initializers must set it, and System.Text.Json rejects input that has no
        /// "parentId".
        /// </summary>
        [JsonPropertyName("parentId")]
        public required string ParentId { get; init; }

        /// <summary>
        /// Nullable. When it is empty, "index" is not written to JSON; Numbering follows the same
        /// rule.
        /// </summary>
        [JsonPropertyName("index")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? Index { get; init; }

        [JsonPropertyName("title")]
        public required string Title { get; init; }

        [JsonPropertyName("numbering")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Numbering { get; init; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("OperationPayloadsAddSection");
            sb.Append(" { ");
            if (BuildToString(sb))
                sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Output looks like "ParentId = p, Index = 2, Title = t, Numbering = ". A null Numbering
        /// or Index appends nothing after the equals sign. EnsureSufficientExecutionStack throws
        /// InsufficientExecutionStackException when the stack is nearly exhausted.
        /// </summary>
        bool BuildToString(StringBuilder sb)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            sb.Append("ParentId = ").Append(ParentId);
            sb.Append(", Index = ").Append(Index);
            sb.Append(", Title = ").Append(Title);
            sb.Append(", Numbering = ").Append(Numbering);
            return true;
        }

        /// <summary>
        /// Returns true if the instances are equal
        /// </summary>
        public static bool operator ==(OperationPayloadsAddSection left, OperationPayloadsAddSection right) => ReferenceEquals(left, right) || left is not null && left.Equals(right);

        /// <summary>
        /// Returns true if the instances are not equal
        /// </summary>
        public static bool operator !=(OperationPayloadsAddSection left, OperationPayloadsAddSection right) => !(left == right);

        /// <summary>
        /// Unchecked multiply-and-add over the type and all four members, with -1521134295 as the
        /// multiplier. Overflow wraps silently, and a null member contributes 0.
        /// </summary>
        public override int GetHashCode()
            => unchecked(
                (((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
                + EqualityComparer<string>.Default.GetHashCode(ParentId)) * -1521134295
                + EqualityComparer<int?>.Default.GetHashCode(Index)) * -1521134295
                + EqualityComparer<string>.Default.GetHashCode(Title)) * -1521134295
                + EqualityComparer<string?>.Default.GetHashCode(Numbering)
                );

        public override bool Equals(object? obj) => Equals(obj as OperationPayloadsAddSection);

        /// <summary>
        /// Short-circuits from left to right, so the first member that differs ends the comparison.
        /// Strings are compared ordinally and case-sensitively.
        /// </summary>
        public bool Equals(OperationPayloadsAddSection? other)
            => ReferenceEquals(this, other) || other is not null
                && EqualityContract == other.EqualityContract
                && EqualityComparer<string>.Default.Equals(ParentId, other.ParentId)
                && EqualityComparer<int?>.Default.Equals(Index, other.Index)
                && EqualityComparer<string>.Default.Equals(Title, other.Title)
                && EqualityComparer<string?>.Default.Equals(Numbering, other.Numbering)
            ;

        /// <summary>
        /// Copy built through the private constructor, which assigns every member directly.
        /// </summary>
        public OperationPayloadsAddSection Clone()
            => new OperationPayloadsAddSection(this);

        /// <summary>
        /// Copy constructor.
        /// </summary>
        [SetsRequiredMembers]
        OperationPayloadsAddSection(OperationPayloadsAddSection original)
        {
            ParentId = original.ParentId;
            Index = original.Index;
            Title = original.Title;
            Numbering = original.Numbering;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationPayloadsAddSection" /> class.
        /// </summary>
        public OperationPayloadsAddSection()
        {
        }
    }
}
