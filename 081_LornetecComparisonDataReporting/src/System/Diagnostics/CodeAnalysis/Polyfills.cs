/*
 * Declares attribute types under the System, System.Runtime.CompilerServices and
 * Microsoft.CodeAnalysis namespaces. The C# compiler finds these types by their full names when it
 * handles required members, caller argument expressions, readonly references, nullable annotations
 * and ref safety rules. Defining them here lets those language features build when the referenced
 * framework does not supply the types. EditorBrowsable Never hides the marked types from editor
 * completion lists.
 */
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// This type is public while most of the others here are internal. On a constructor, it tells
    /// the compiler that the constructor sets every required member, so callers need no object
    /// initializer.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class SetsRequiredMembersAttribute : Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    // Required at the *compiler* level to enforce required members
    [
        AttributeUsage(AttributeTargets.Class
                       | AttributeTargets.Struct
                       | AttributeTargets.Field
                       | AttributeTargets.Property,
            Inherited = false)
    ]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class RequiredMemberAttribute : Attribute
    {
    }

    // Also used internally when the compiler sees a “required” thing it doesn’t yet support
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class CompilerFeatureRequiredAttribute : Attribute
    {
        public CompilerFeatureRequiredAttribute(string featureName)
        {
        }
    }

    /// <summary>
    /// The compiler fills a parameter marked with this attribute with the source text of the
    /// argument named by ParameterName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        private readonly string parameterName;

        public CallerArgumentExpressionAttribute(string parameterName)
        {
            this.parameterName = parameterName;
        }

        public string ParameterName
        {
            get { return this.parameterName; }
        }
    }
}

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// The compiler uses this attribute to mark types that it generates into the assembly itself.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler puts this marker on readonly structs and on in parameters and ref readonly
    /// returns.
    /// </summary>
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(
        AttributeTargets.Class
        | AttributeTargets.Event
        | AttributeTargets.Field
        | AttributeTargets.GenericParameter
        | AttributeTargets.Parameter
        | AttributeTargets.Property
        | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// There is one byte per type position in the signature. 0 means oblivious, 1 means not
        /// annotated and 2 means annotated. The single-byte constructor stores one flag that covers
        /// every position.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte b)
        {
            NullableFlags = new[] { b };
        }

        public NullableAttribute(byte[] b)
        {
            NullableFlags = b;
        }
    }

    [AttributeUsage(
        AttributeTargets.Class
        | AttributeTargets.Delegate
        | AttributeTargets.Interface
        | AttributeTargets.Method
        | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// This is the default nullable flag for members within the marked scope, unless a
        /// NullableAttribute overrides it.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte b)
        {
            Flag = b;
        }
    }

    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// This records which version of the ref safety rules the module was compiled under.
        /// </summary>
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
        {
            this.Version = version;
        }
    }
}
