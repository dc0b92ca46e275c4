/*
 * Declares internal copies of the attribute types the C# compiler uses to record nullability
 * annotations and ref-safety rules in metadata. Each type is marked Embedded and does nothing
 * beyond storing its constructor argument in a public readonly field.
 */
#pragma warning disable SA1402


namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Polyfill attribute for common items from the `System.Runtime.CompilerServices` namespace.
    /// </summary>
    [CodeAnalysis.Embedded]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// Holds one flag per position in the annotated type.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte flag)
        {
            // The single-flag constructor wraps its argument in a one-element array, so readers
            // always see an array.
            NullableFlags = new byte[] { flag };
        }

        public NullableAttribute(byte[] flags)
        {
            // The caller's array is stored directly.
            NullableFlags = flags;
        }
    }

    /// <inheritdoc />
    [CodeAnalysis.Embedded]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Holds the default nullability flag for members inside the annotated type or method.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }

    /// <inheritdoc />
    [CodeAnalysis.Embedded]
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// Stored exactly as passed to the constructor.
        /// </summary>
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
        {
            Version = version;
        }
    }
}
