/*
 * Holds a JSON-mapped value made of a required parent id, a required title and an optional integer
 * index. Instances are set once through init-only properties, from an object initializer, from
 * deserialization or from Clone. Equals and GetHashCode both use the same three members, so equal
 * instances hash alike and can serve as dictionary keys.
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
    public sealed class OperationPayloadsAddPlaceholder : IEquatable<OperationPayloadsAddPlaceholder>
    {
        /// <summary>
        /// Typeof this sealed class, so it never differs between two instances. It still takes part
        /// in Equals and seeds the hash.
        /// </summary>
        Type EqualityContract => typeof(OperationPayloadsAddPlaceholder);

        [JsonPropertyName("parentId")]
        public required string ParentId { get; init; }

        /// <summary>
        /// Nullable. When it has no value, the "index" property is left out of written JSON instead
        /// of being written as null.
        /// </summary>
        [JsonPropertyName("index")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? Index { get; init; }

        /// <summary>
        /// Required like ParentId: an object initializer must set it, and System.Text.Json fails on
        /// input that has no "title".
        /// </summary>
        [JsonPropertyName("title")]
        public required string Title { get; init; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("OperationPayloadsAddPlaceholder");
            sb.Append(" { ");
            if (BuildToString(sb))
                sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Produces text such as "ParentId = p1, Index = , Title = Intro". A null Index appends
        /// nothing. The stack check throws before deep recursion can overflow the stack.
        /// </summary>
        bool BuildToString(StringBuilder sb)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            sb.Append("ParentId = ").Append(ParentId);
            sb.Append(", Index = ").Append(Index);
            sb.Append(", Title = ").Append(Title);
            return true;
        }

        /// <summary>
        /// Returns true if the instances are equal
        /// </summary>
        public static bool operator ==(OperationPayloadsAddPlaceholder left, OperationPayloadsAddPlaceholder right) => ReferenceEquals(left, right) || left is not null && left.Equals(right);

        /// <summary>
        /// Returns true if the instances are not equal
        /// </summary>
        public static bool operator !=(OperationPayloadsAddPlaceholder left, OperationPayloadsAddPlaceholder right) => !(left == right);

        /// <summary>
        /// Null Index hashes to 0, so an empty Index and an Index of 0 add the same amount. Equals
        /// still tells them apart.
        /// </summary>
        public override int GetHashCode()
            => unchecked(
                ((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
                + EqualityComparer<string>.Default.GetHashCode(ParentId)) * -1521134295
                + EqualityComparer<int?>.Default.GetHashCode(Index)) * -1521134295
                + EqualityComparer<string>.Default.GetHashCode(Title)
                );

        public override bool Equals(object? obj) => Equals(obj as OperationPayloadsAddPlaceholder);

        /// <summary>
        /// Ordinal string comparison for ParentId and Title. Index matches only if both values are
        /// null, or both hold the same number.
        /// </summary>
        public bool Equals(OperationPayloadsAddPlaceholder? other)
            => ReferenceEquals(this, other) || other is not null
                && EqualityContract == other.EqualityContract
                && EqualityComparer<string>.Default.Equals(ParentId, other.ParentId)
                && EqualityComparer<int?>.Default.Equals(Index, other.Index)
                && EqualityComparer<string>.Default.Equals(Title, other.Title)
            ;

        /// <summary>
        /// Returns a new instance with the same three values through the private copy constructor.
        /// </summary>
        public OperationPayloadsAddPlaceholder Clone()
            => new OperationPayloadsAddPlaceholder(this);

        /// <summary>
        /// Copy constructor.
        /// </summary>
        [SetsRequiredMembers]
        OperationPayloadsAddPlaceholder(OperationPayloadsAddPlaceholder original)
        {
            ParentId = original.ParentId;
            Index = original.Index;
            Title = original.Title;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationPayloadsAddPlaceholder" /> class.
        /// </summary>
        public OperationPayloadsAddPlaceholder()
        {
        }
    }
}
