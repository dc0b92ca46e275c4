/*
 * Carries a JSON-mapped value of four members: a required list of strings, a required origin, and
 * an optional string id and use. The properties are init-only, so an instance is filled once,
 * through an object initializer or by System.Text.Json, and is then only read. ToString,
 * GetHashCode, Equals and the copy constructor each go through the same four members in the same
 * order, so a new property has to be added to all four to keep equality, hashing and copying
 * consistent.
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
    public sealed class OperationPayloadsAddMatterTerms : IEquatable<OperationPayloadsAddMatterTerms>
    {
        /// <summary>
        /// Always typeof this sealed class, so for any non-null other the check in Equals passes.
        /// It also seeds the hash.
        /// </summary>
        Type EqualityContract => typeof(OperationPayloadsAddMatterTerms);

        /// <summary>
        /// Required: the compiler makes object initializers set it, and System.Text.Json rejects
        /// input that has no "terms" property.
        /// </summary>
        [JsonPropertyName("terms")]
        public required IReadOnlyList<string> Terms { get; init; }

        [JsonPropertyName("origin")]
        public required OperationPayloadsAddMatterTermsOrigin Origin { get; init; }

        /// <summary>
        /// Left out of written JSON when null; Use below is handled the same way.
        /// </summary>
        [JsonPropertyName("redactionSetId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? RedactionSetId { get; init; }

        [JsonPropertyName("use")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public MatterTermUse? Use { get; init; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("OperationPayloadsAddMatterTerms");
            sb.Append(" { ");
            if (BuildToString(sb))
                sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Appends "Name = value" for each member. A null member appends nothing, which gives text
        /// such as "RedactionSetId = ,". Terms is written through the list object's own ToString,
        /// not item by item. The stack check throws InsufficientExecutionStackException before
        /// nested ToString calls can overflow the stack. Returning true makes ToString add the
        /// space before the closing brace.
        /// </summary>
        bool BuildToString(StringBuilder sb)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            sb.Append("Terms = ").Append(Terms);
            sb.Append(", Origin = ").Append(Origin);
            sb.Append(", RedactionSetId = ").Append(RedactionSetId);
            sb.Append(", Use = ").Append(Use);
            return true;
        }

        /// <summary>
        /// Returns true if the instances are equal
        /// </summary>
        public static bool operator ==(OperationPayloadsAddMatterTerms left, OperationPayloadsAddMatterTerms right) => ReferenceEquals(left, right) || left is not null && left.Equals(right);

        /// <summary>
        /// Returns true if the instances are not equal
        /// </summary>
        public static bool operator !=(OperationPayloadsAddMatterTerms left, OperationPayloadsAddMatterTerms right) => !(left == right);

        /// <summary>
        /// Each step multiplies the running hash by -1521134295 and adds the next member's hash,
        /// and a null member adds 0. The arithmetic is unchecked, so overflow wraps instead of
        /// throwing. Terms is hashed as a list object, which matches how Equals compares it.
        /// </summary>
        public override int GetHashCode()
            => unchecked(
                (((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
                + EqualityComparer<IReadOnlyList<string>>.Default.GetHashCode(Terms)) * -1521134295
                + EqualityComparer<OperationPayloadsAddMatterTermsOrigin>.Default.GetHashCode(Origin)) * -1521134295
                + EqualityComparer<string?>.Default.GetHashCode(RedactionSetId)) * -1521134295
                + EqualityComparer<MatterTermUse?>.Default.GetHashCode(Use)
                );

        public override bool Equals(object? obj) => Equals(obj as OperationPayloadsAddMatterTerms);

        /// <summary>
        /// Terms is compared with the list's own Equals, not element by element. Two separate lists
        /// holding the same strings count as equal only if that list type overrides Equals.
        /// </summary>
        public bool Equals(OperationPayloadsAddMatterTerms? other)
            => ReferenceEquals(this, other) || other is not null
                && EqualityContract == other.EqualityContract
                && EqualityComparer<IReadOnlyList<string>>.Default.Equals(Terms, other.Terms)
                && EqualityComparer<OperationPayloadsAddMatterTermsOrigin>.Default.Equals(Origin, other.Origin)
                && EqualityComparer<string?>.Default.Equals(RedactionSetId, other.RedactionSetId)
                && EqualityComparer<MatterTermUse?>.Default.Equals(Use, other.Use)
            ;

        /// <summary>
        /// Shallow copy: the clone points to the same Terms list instance as this one.
        /// </summary>
        public OperationPayloadsAddMatterTerms Clone()
            => new OperationPayloadsAddMatterTerms(this);

        /// <summary>
        /// Copy constructor.
        /// </summary>
        [SetsRequiredMembers]
        OperationPayloadsAddMatterTerms(OperationPayloadsAddMatterTerms original)
        {
            Terms = original.Terms;
            Origin = original.Origin;
            RedactionSetId = original.RedactionSetId;
            Use = original.Use;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationPayloadsAddMatterTerms" /> class.
        /// </summary>
        public OperationPayloadsAddMatterTerms()
        {
        }
    }
}
