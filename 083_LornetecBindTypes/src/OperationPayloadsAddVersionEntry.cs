/*
 * Pairs a required string id with a required integer version as a JSON-mapped value. Both
 * properties are required and init-only, so every instance carries both values from construction
 * on, and nothing changes them afterward. Equality and hashing use exactly these two values, so
 * equal pairs always produce equal hash codes.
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
    public sealed class OperationPayloadsAddVersionEntry : IEquatable<OperationPayloadsAddVersionEntry>
    {
        /// <summary>
        /// Fixed to this sealed type, so its check in Equals always passes for a non-null other.
        /// </summary>
        Type EqualityContract => typeof(OperationPayloadsAddVersionEntry);

        [JsonPropertyName("entryId")]
        public required string EntryId { get; init; }

        /// <summary>
        /// A non-nullable int with no ignore condition, so it is always written to JSON, even when
        /// it is 0.
        /// </summary>
        [JsonPropertyName("sourceVersion")]
        public required int SourceVersion { get; init; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("OperationPayloadsAddVersionEntry");
            sb.Append(" { ");
            if (BuildToString(sb))
                sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// For EntryId "e1" and SourceVersion 3, ToString returns "OperationPayloadsAddVersionEntry
        /// { EntryId = e1, SourceVersion = 3 }".
        /// </summary>
        bool BuildToString(StringBuilder sb)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            sb.Append("EntryId = ").Append(EntryId);
            sb.Append(", SourceVersion = ").Append(SourceVersion);
            return true;
        }

        /// <summary>
        /// Returns true if the instances are equal
        /// </summary>
        public static bool operator ==(OperationPayloadsAddVersionEntry left, OperationPayloadsAddVersionEntry right) => ReferenceEquals(left, right) || left is not null && left.Equals(right);

        /// <summary>
        /// Returns true if the instances are not equal
        /// </summary>
        public static bool operator !=(OperationPayloadsAddVersionEntry left, OperationPayloadsAddVersionEntry right) => !(left == right);

        /// <summary>
        /// An int hashes to itself, so SourceVersion 3 adds 3 to the EntryId step multiplied by
        /// -1521134295. The sum wraps on overflow because of unchecked.
        /// </summary>
        public override int GetHashCode()
            => unchecked(
                (EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
                + EqualityComparer<string>.Default.GetHashCode(EntryId)) * -1521134295
                + EqualityComparer<int>.Default.GetHashCode(SourceVersion)
                );

        public override bool Equals(object? obj) => Equals(obj as OperationPayloadsAddVersionEntry);

        /// <summary>
        /// True for the same reference, or for a non-null other with an ordinally equal EntryId and
        /// the same SourceVersion.
        /// </summary>
        public bool Equals(OperationPayloadsAddVersionEntry? other)
            => ReferenceEquals(this, other) || other is not null
                && EqualityContract == other.EqualityContract
                && EqualityComparer<string>.Default.Equals(EntryId, other.EntryId)
                && EqualityComparer<int>.Default.Equals(SourceVersion, other.SourceVersion)
            ;

        public OperationPayloadsAddVersionEntry Clone()
            => new OperationPayloadsAddVersionEntry(this);

        /// <summary>
        /// Copy constructor.
        /// </summary>
        [SetsRequiredMembers]
        OperationPayloadsAddVersionEntry(OperationPayloadsAddVersionEntry original)
        {
            EntryId = original.EntryId;
            SourceVersion = original.SourceVersion;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationPayloadsAddVersionEntry" /> class.
        /// </summary>
        public OperationPayloadsAddVersionEntry()
        {
        }
    }
}
