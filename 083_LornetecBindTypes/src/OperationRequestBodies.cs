/*
 * Immutable request bodies, one per operation, that System.Text.Json maps to and from JSON under
 * fixed property names, leaving optional members out of the output when they are null. Each class
 * follows one pattern: readonly backing fields set through init accessors, value equality that
 * checks EqualityContract and then every field in declaration order, a hash built from the same
 * fields, and a ToString that delegates to PrintMembers. Clone goes through a private copy
 * constructor that copies each field reference, so nested objects, lists and dictionaries are
 * shared with the source. Every constructor calls ProtectionRuntime.Guard.Initialize before any
 * field is assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

#pragma warning disable 8618
#pragma warning disable 8625

namespace Lornetec.Bind.Types
{
    /// <summary>
    /// Request body of <c>OperationRequest</c> for <c>adoptVersion</c>.
    /// </summary>
    public sealed class OperationPayloadsAdoptVersion : IEquatable<OperationPayloadsAdoptVersion>
    {
        /// <summary>
        /// Unlike the other fields this one is not nullable and its property has no JsonIgnore
        /// condition, so sourceVersion is written on every serialisation, even when it is 0.
        /// </summary>
        private readonly int sourceVersion;
        /// <summary>
        /// Nullable so that an unset value (null, left out of the JSON) stays distinct from an
        /// explicit false.
        /// </summary>
        private readonly bool? carry;
        private readonly string? sha256;
        private readonly int? pageCount;
        private readonly string? format;
        /// <summary>
        /// Serialised under the JSON name params; the init accessor stores the reference it is
        /// given, not a copy.
        /// </summary>
        private readonly IReadOnlyDictionary<string, object?>? parameters;

        private Type EqualityContract => typeof(OperationPayloadsAdoptVersion);

        /// <summary>
        /// required makes C# callers set this in an object initializer; with no WhenWritingNull
        /// condition it is always emitted.
        /// </summary>
        [JsonPropertyName("sourceVersion")]
        public required int SourceVersion
        {
            get
            {
                return this.sourceVersion;
            }
            init
            {
                this.sourceVersion = value;
            }
        }

        /// <summary>
        /// WhenWritingNull drops the carry key entirely when Carry is null; the same condition
        /// applies to Sha256, PageCount, Format and Params below.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("carry")]
        public bool? Carry
        {
            get
            {
                return this.carry;
            }
            init
            {
                this.carry = value;
            }
        }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("sha256")]
        public string? Sha256
        {
            get
            {
                return this.sha256;
            }
            init
            {
                this.sha256 = value;
            }
        }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("pageCount")]
        public int? PageCount
        {
            get
            {
                return this.pageCount;
            }
            init
            {
                this.pageCount = value;
            }
        }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("format")]
        public string? Format
        {
            get
            {
                return this.format;
            }
            init
            {
                this.format = value;
            }
        }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("params")]
        public IReadOnlyDictionary<string, object?>? Params
        {
            get
            {
                return this.parameters;
            }
            init
            {
                this.parameters = value;
            }
        }

        /// <summary>
        /// With only SourceVersion = 3 and PageCount = 12 set, this yields
        /// "OperationPayloadsAdoptVersion { SourceVersion = 3, Carry = , Sha256 = , PageCount = 12,
        /// Format = , Params =  }", because null members append nothing.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("OperationPayloadsAdoptVersion");
            builder.Append(" { ");
            // PrintMembers always returns true, so the space before the closing brace is always
            // added.
            if (this.PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException when the stack is nearly exhausted, so
            // runaway recursion through nested members' ToString becomes a catchable error instead
            // of a stack overflow.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("SourceVersion = ");
            builder.Append(this.SourceVersion.ToString());
            builder.Append(", Carry = ");
            // Nullable ToString returns an empty string for null and True or False otherwise, so
            // an unset Carry prints as nothing.
            builder.Append(this.Carry.ToString());
            builder.Append(", Sha256 = ");
            builder.Append(this.Sha256);
            builder.Append(", PageCount = ");
            builder.Append(this.PageCount.ToString());
            builder.Append(", Format = ");
            builder.Append(this.Format);
            builder.Append(", Params = ");
            // Appended as an object, so the text is whatever the dictionary type's ToString
            // returns; the entries are listed only if that type does so, and null appends nothing.
            builder.Append(this.Params);
            return true;
        }

        /// <summary>
        /// Defined as the negation of ==, so the two operators always agree.
        /// </summary>
        public static bool operator !=(OperationPayloadsAdoptVersion left, OperationPayloadsAdoptVersion right)
        {
            return !(left == right);
        }

        public static bool operator ==(OperationPayloadsAdoptVersion left, OperationPayloadsAdoptVersion right)
        {
            // The reference check comes first, so two nulls are equal and a shared instance skips
            // the field comparison; a null left with a non-null right gives false without calling
            // Equals.
            return (object)left == (object)right || ((object)left != null && left.Equals(right));
        }

        public override int GetHashCode()
        {
            // Starts from the hash of EqualityContract and, for each field in the same order as
            // Equals, multiplies the running value by -1521134295 and adds that field's hash. Null
            // fields contribute 0, and overflow wraps in the default unchecked context. Params
            // contributes its own GetHashCode, which depends on content only if the dictionary
            // type defines it that way.
            return (((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.sourceVersion)) * -1521134295 + EqualityComparer<bool?>.Default.GetHashCode(this.carry)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.sha256)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(this.pageCount)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.format)) * -1521134295 + EqualityComparer<IReadOnlyDictionary<string, object?>?>.Default.GetHashCode(this.parameters);
        }

        public override bool Equals(object? obj)
        {
            // The as cast yields null for anything that is not this type, so Equals(object)
            // returns false for other types and for null.
            return this.Equals(obj as OperationPayloadsAdoptVersion);
        }

        public bool Equals(OperationPayloadsAdoptVersion? other)
        {
            // Payloads are equal when they are the same instance, or when other is non-null, has
            // the same EqualityContract and matches field by field. Strings compare ordinally. The
            // Params dictionary compares through its own Equals, which is reference identity
            // unless its type overrides it, so two separately built dictionaries with identical
            // entries make the payloads unequal under that default.
            return (object)this == (object)other || ((object?)other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<int>.Default.Equals(this.sourceVersion, other.sourceVersion) && EqualityComparer<bool?>.Default.Equals(this.carry, other.carry) && EqualityComparer<string?>.Default.Equals(this.sha256, other.sha256) && EqualityComparer<int?>.Default.Equals(this.pageCount, other.pageCount) && EqualityComparer<string?>.Default.Equals(this.format, other.format) && EqualityComparer<IReadOnlyDictionary<string, object?>?>.Default.Equals(this.parameters, other.parameters));
        }

        /// <summary>
        /// The copy is shallow: the new instance shares the Params dictionary reference with this
        /// one.
        /// </summary>
        public OperationPayloadsAdoptVersion Clone()
        {
            return new OperationPayloadsAdoptVersion(this);
        }

        /// <summary>
        /// SetsRequiredMembers lets Clone call this constructor without an object initializer even
        /// though SourceVersion is required. That means this constructor must assign every field
        /// itself; a field not copied here keeps its default value in the clone.
        /// </summary>
        [SetsRequiredMembers]
        private OperationPayloadsAdoptVersion(OperationPayloadsAdoptVersion original)
        {
            ProtectionRuntime.Guard.Initialize();
            this.sourceVersion = original.sourceVersion;
            this.carry = original.carry;
            this.sha256 = original.sha256;
            this.pageCount = original.pageCount;
            this.format = original.format;
            this.parameters = original.parameters;
        }

        /// <summary>
        /// Public parameterless constructor used by object initializers and by System.Text.Json
        /// when deserialising; it sets no field itself and leaves all values to the init accessors.
        /// </summary>
        public OperationPayloadsAdoptVersion()
        {
            ProtectionRuntime.Guard.Initialize();
        }
    }

    /// <summary>
    /// Request body of <c>OperationRequest</c> for <c>createAudience</c>.
    /// </summary>
    public sealed class OperationPayloadsCreateAudience : IEquatable<OperationPayloadsCreateAudience>
    {
        /// <summary>
        /// Both fields are non-nullable and neither property has a WhenWritingNull condition, so
        /// name and treatAs appear in every serialised body.
        /// </summary>
        private readonly string name;
        private readonly string treatAs;

        private Type EqualityContract => typeof(OperationPayloadsCreateAudience);

        /// <summary>
        /// Non-empty.
        /// </summary>
        [JsonPropertyName("name")]
        public required string Name
        {
            get
            {
                return this.name;
            }
            init
            {
                this.name = value;
            }
        }

        /// <summary>
        /// The principal about whom these Sources should be treated in GenAI-generated output, e.g. "the client" or "my child".
        /// </summary>
        [JsonPropertyName("treatAs")]
        public required string TreatAs
        {
            get
            {
                return this.treatAs;
            }
            init
            {
                this.treatAs = value;
            }
        }

        /// <summary>
        /// For example, this yields "OperationPayloadsCreateAudience { Name = Team, TreatAs = the
        /// client }".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("OperationPayloadsCreateAudience");
            builder.Append(" { ");
            if (this.PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// Always returns true, which ToString relies on to add the space before the closing brace.
        /// </summary>
        private bool PrintMembers(StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Name = ");
            builder.Append(this.Name);
            builder.Append(", TreatAs = ");
            builder.Append(this.TreatAs);
            return true;
        }

        public static bool operator !=(OperationPayloadsCreateAudience left, OperationPayloadsCreateAudience right)
        {
            return !(left == right);
        }

        public static bool operator ==(OperationPayloadsCreateAudience left, OperationPayloadsCreateAudience right)
        {
            return (object)left == (object)right || ((object)left != null && left.Equals(right));
        }

        public override int GetHashCode()
        {
            // This is the two-field form of the same combination, (hash(Type) * -1521134295 +
            // hash(name)) * -1521134295 + hash(treatAs), where a null string hashes to 0.
            return (EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.name)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.treatAs);
        }

        public override bool Equals(object? obj)
        {
            return this.Equals(obj as OperationPayloadsCreateAudience);
        }

        public bool Equals(OperationPayloadsCreateAudience? other)
        {
            // The default string comparer is ordinal and case-sensitive, so a TreatAs of "The
            // client" and one of "the client" make unequal payloads.
            return (object)this == (object)other || ((object?)other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<string>.Default.Equals(this.name, other.name) && EqualityComparer<string>.Default.Equals(this.treatAs, other.treatAs));
        }

        public OperationPayloadsCreateAudience Clone()
        {
            return new OperationPayloadsCreateAudience(this);
        }

        /// <summary>
        /// Copies both string references; strings are immutable, so nothing in the clone can change
        /// through the original.
        /// </summary>
        [SetsRequiredMembers]
        private OperationPayloadsCreateAudience(OperationPayloadsCreateAudience original)
        {
            ProtectionRuntime.Guard.Initialize();
            this.name = original.name;
            this.treatAs = original.treatAs;
        }

        /// <summary>
        /// Both fields stay null until the required init accessors run.
        /// </summary>
        public OperationPayloadsCreateAudience()
        {
            ProtectionRuntime.Guard.Initialize();
        }
    }

    /// <summary>
    /// Request body of <c>OperationRequest</c> for <c>createRedactionSet</c>.
    /// </summary>
    public sealed class OperationPayloadsCreateRedactionSet : IEquatable<OperationPayloadsCreateRedactionSet>
    {
        /// <summary>
        /// hiddenFrom is compared and hashed with EqualityComparer&lt;HiddenFrom&gt;.Default, so
        /// what counts as equal here is decided by the HiddenFrom type.
        /// </summary>
        private readonly HiddenFrom hiddenFrom;
        private readonly string? name;

        private Type EqualityContract => typeof(OperationPayloadsCreateRedactionSet);

        /// <summary>
        /// Required and carrying no WhenWritingNull condition, so hiddenFrom is always present in
        /// the JSON output.
        /// </summary>
        [JsonPropertyName("hiddenFrom")]
        public required HiddenFrom HiddenFrom
        {
            get
            {
                return this.hiddenFrom;
            }
            init
            {
                this.hiddenFrom = value;
            }
        }

        /// <summary>
        /// Optional.  If specified, this is used as the name of the redaction set derived Bundle.
        /// </summary>
        [JsonPropertyName("name")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Name
        {
            get
            {
                return this.name;
            }
            init
            {
                this.name = value;
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("OperationPayloadsCreateRedactionSet");
            builder.Append(" { ");
            if (this.PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("HiddenFrom = ");
            // Appended through HiddenFrom's own string form, so this part of the text depends on
            // how that type renders itself.
            builder.Append(this.HiddenFrom);
            builder.Append(", Name = ");
            builder.Append(this.Name);
            return true;
        }

        public static bool operator !=(OperationPayloadsCreateRedactionSet left, OperationPayloadsCreateRedactionSet right)
        {
            return !(left == right);
        }

        public static bool operator ==(OperationPayloadsCreateRedactionSet left, OperationPayloadsCreateRedactionSet right)
        {
            return (object)left == (object)right || ((object)left != null && left.Equals(right));
        }

        public override int GetHashCode()
        {
            // Computed as (hash(Type) * -1521134295 + hash(hiddenFrom)) * -1521134295 +
            // hash(name); when Name is unset, the last step adds 0.
            return (EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + EqualityComparer<HiddenFrom>.Default.GetHashCode(this.hiddenFrom)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.name);
        }

        public override bool Equals(object? obj)
        {
            return this.Equals(obj as OperationPayloadsCreateRedactionSet);
        }

        public bool Equals(OperationPayloadsCreateRedactionSet? other)
        {
            // Payloads are equal when the hiddenFrom values are equal under HiddenFrom's comparer
            // and the names match; two null names count as equal.
            return (object)this == (object)other || ((object?)other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<HiddenFrom>.Default.Equals(this.hiddenFrom, other.hiddenFrom) && EqualityComparer<string?>.Default.Equals(this.name, other.name));
        }

        public OperationPayloadsCreateRedactionSet Clone()
        {
            return new OperationPayloadsCreateRedactionSet(this);
        }

        /// <summary>
        /// Copies hiddenFrom as held, a value or a reference, so any mutable state inside it is
        /// shared with the clone.
        /// </summary>
        [SetsRequiredMembers]
        private OperationPayloadsCreateRedactionSet(OperationPayloadsCreateRedactionSet original)
        {
            ProtectionRuntime.Guard.Initialize();
            this.hiddenFrom = original.hiddenFrom;
            this.name = original.name;
        }

        public OperationPayloadsCreateRedactionSet()
        {
            ProtectionRuntime.Guard.Initialize();
        }
    }

    /// <summary>
    /// Request body of <c>OperationRequest</c> for <c>customiseRulePack</c>.
    /// </summary>
    public sealed class OperationPayloadsCustomiseRulePack : IEquatable<OperationPayloadsCustomiseRulePack>
    {
        /// <summary>
        /// This is the only payload field, so beyond the type check, equality, hashing and text
        /// output depend on it alone.
        /// </summary>
        private readonly RulePackPatch patch;

        private Type EqualityContract => typeof(OperationPayloadsCustomiseRulePack);

        /// <summary>
        /// Required and always serialised under the patch key.
        /// </summary>
        [JsonPropertyName("patch")]
        public required RulePackPatch Patch
        {
            get
            {
                return this.patch;
            }
            init
            {
                this.patch = value;
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("OperationPayloadsCustomiseRulePack");
            builder.Append(" { ");
            if (this.PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Patch = ");
            builder.Append(this.Patch);
            return true;
        }

        public static bool operator !=(OperationPayloadsCustomiseRulePack left, OperationPayloadsCustomiseRulePack right)
        {
            return !(left == right);
        }

        public static bool operator ==(OperationPayloadsCustomiseRulePack left, OperationPayloadsCustomiseRulePack right)
        {
            return (object)left == (object)right || ((object)left != null && left.Equals(right));
        }

        public override int GetHashCode()
        {
            // With one field the hash is hash(Type) * -1521134295 + hash(patch); a null patch adds
            // 0 and leaves only the type term.
            return EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + EqualityComparer<RulePackPatch>.Default.GetHashCode(this.patch);
        }

        public override bool Equals(object? obj)
        {
            return this.Equals(obj as OperationPayloadsCustomiseRulePack);
        }

        public bool Equals(OperationPayloadsCustomiseRulePack? other)
        {
            // Equality rests entirely on RulePackPatch's Equals; if that type does not override
            // it, two payloads are equal only when they hold the same patch instance.
            return (object)this == (object)other || ((object?)other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<RulePackPatch>.Default.Equals(this.patch, other.patch));
        }

        public OperationPayloadsCustomiseRulePack Clone()
        {
            return new OperationPayloadsCustomiseRulePack(this);
        }

        /// <summary>
        /// The clone shares the patch reference with the original; the patch itself is not copied.
        /// </summary>
        [SetsRequiredMembers]
        private OperationPayloadsCustomiseRulePack(OperationPayloadsCustomiseRulePack original)
        {
            ProtectionRuntime.Guard.Initialize();
            this.patch = original.patch;
        }

        public OperationPayloadsCustomiseRulePack()
        {
            ProtectionRuntime.Guard.Initialize();
        }
    }

    /// <summary>
    /// Request body of <c>OperationRequest</c> for <c>duplicateBundle</c>.
    /// </summary>
    public sealed class OperationPayloadsDuplicateBundle : IEquatable<OperationPayloadsDuplicateBundle>
    {
        /// <summary>
        /// The three required strings have no WhenWritingNull condition and are written on every
        /// serialisation.
        /// </summary>
        private readonly string bundleId;
        private readonly string name;
        private readonly string audienceId;
        /// <summary>
        /// The optional members stay null unless set, and are then left out of the JSON.
        /// </summary>
        private readonly Bundle? copy;
        private readonly RulePack? rulePack;
        /// <summary>
        /// Holds the list reference passed to the init accessor, not a copy.
        /// </summary>
        private readonly IReadOnlyList<SeriesStart>? series;

        private Type EqualityContract => typeof(OperationPayloadsDuplicateBundle);

        /// <summary>
        /// The id of the Bundle being copied.
        /// </summary>
        [JsonPropertyName("bundleId")]
        public required string BundleId
        {
            get
            {
                return this.bundleId;
            }
            init
            {
                this.bundleId = value;
            }
        }

        /// <summary>
        /// Non-empty. The name the new Bundle will be given.
        /// </summary>
        [JsonPropertyName("name")]
        public required string Name
        {
            get
            {
                return this.name;
            }
            init
            {
                this.name = value;
            }
        }

        /// <summary>
        /// The Audience for the new Bundle.
        /// </summary>
        [JsonPropertyName("audienceId")]
        public required string AudienceId
        {
            get
            {
                return this.audienceId;
            }
            init
            {
                this.audienceId = value;
            }
        }

        /// <summary>
        /// Nests a whole Bundle object in the request body; when it is null, the copy key is
        /// omitted.
        /// </summary>
        [JsonPropertyName("copy")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Bundle? Copy
        {
            get
            {
                return this.copy;
            }
            init
            {
                this.copy = value;
            }
        }

        /// <summary>
        /// Defaults to the original Bundle's Rule Pack.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("rulePack")]
        public RulePack? RulePack
        {
            get
            {
                return this.rulePack;
            }
            init
            {
                this.rulePack = value;
            }
        }

        /// <summary>
        /// Defaults to the original Bundle's Series (latest Version of each).
        /// </summary>
        [JsonPropertyName("series")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public IReadOnlyList<SeriesStart>? Series
        {
            get
            {
                return this.series;
            }
            init
            {
                this.series = value;
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("OperationPayloadsDuplicateBundle");
            builder.Append(" { ");
            if (this.PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("BundleId = ");
            builder.Append(this.BundleId);
            builder.Append(", Name = ");
            builder.Append(this.Name);
            builder.Append(", AudienceId = ");
            builder.Append(this.AudienceId);
            // Copy, RulePack and Series are appended as objects, so their text comes from their
            // own ToString, and a null one appends nothing.
            builder.Append(", Copy = ");
            builder.Append(this.Copy);
            builder.Append(", RulePack = ");
            builder.Append(this.RulePack);
            builder.Append(", Series = ");
            builder.Append(this.Series);
            return true;
        }

        public static bool operator !=(OperationPayloadsDuplicateBundle left, OperationPayloadsDuplicateBundle right)
        {
            return !(left == right);
        }

        public static bool operator ==(OperationPayloadsDuplicateBundle left, OperationPayloadsDuplicateBundle right)
        {
            return (object)left == (object)right || ((object)left != null && left.Equals(right));
        }

        public override int GetHashCode()
        {
            // Six fields feed the hash in declaration order. For example, when Copy, RulePack and
            // Series are all null, each of the last three steps just multiplies by -1521134295 and
            // adds 0.
            return (((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.bundleId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.name)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.audienceId)) * -1521134295 + EqualityComparer<Bundle?>.Default.GetHashCode(this.copy)) * -1521134295 + EqualityComparer<RulePack?>.Default.GetHashCode(this.rulePack)) * -1521134295 + EqualityComparer<IReadOnlyList<SeriesStart>?>.Default.GetHashCode(this.series);
        }

        public override bool Equals(object? obj)
        {
            return this.Equals(obj as OperationPayloadsDuplicateBundle);
        }

        public bool Equals(OperationPayloadsDuplicateBundle? other)
        {
            // Series is compared with the list's own Equals, which is reference identity unless
            // its type overrides it. So two requests whose series hold equal elements in separate
            // lists compare unequal under that default, and the same applies to Copy and RulePack.
            return (object)this == (object)other || ((object?)other != null && this.EqualityContract == other.EqualityContract && EqualityComparer<string>.Default.Equals(this.bundleId, other.bundleId) && EqualityComparer<string?>.Default.Equals(this.name, other.name) && EqualityComparer<string?>.Default.Equals(this.audienceId, other.audienceId) && EqualityComparer<Bundle?>.Default.Equals(this.copy, other.copy) && EqualityComparer<RulePack?>.Default.Equals(this.rulePack, other.rulePack) && EqualityComparer<IReadOnlyList<SeriesStart>?>.Default.Equals(this.series, other.series));
        }

        public OperationPayloadsDuplicateBundle Clone()
        {
            return new OperationPayloadsDuplicateBundle(this);
        }

        /// <summary>
        /// The clone shares the Copy, RulePack and Series references with the original, so any
        /// change made inside those objects is visible through both.
        /// </summary>
        [SetsRequiredMembers]
        private OperationPayloadsDuplicateBundle(OperationPayloadsDuplicateBundle original)
        {
            ProtectionRuntime.Guard.Initialize();
            this.bundleId = original.bundleId;
            this.name = original.name;
            this.audienceId = original.audienceId;
            this.copy = original.copy;
            this.rulePack = original.rulePack;
            this.series = original.series;
        }

        /// <summary>
        /// The required BundleId, Name and AudienceId must be supplied in the initializer; this
        /// constructor sets no field.
        /// </summary>
        public OperationPayloadsDuplicateBundle()
        {
            ProtectionRuntime.Guard.Initialize();
        }
    }
}
