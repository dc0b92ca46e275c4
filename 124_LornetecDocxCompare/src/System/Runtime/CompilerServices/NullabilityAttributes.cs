/*
 * Declares three internal attribute types in System.Runtime.CompilerServices: a nullability flag
 * set, a nullability context flag and a ref safety rules version. Each one only stores its
 * constructor argument in a readonly public field.
 */
namespace System.Runtime.CompilerServices
{
    // doesn't exist on .NET framework

    [AttributeUsage(
        AttributeTargets.Class
        | AttributeTargets.GenericParameter
        | AttributeTargets.Parameter
        | AttributeTargets.Property
        | AttributeTargets.ReturnValue
        | AttributeTargets.Field
        | AttributeTargets.Event,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// The array is stored as given, not copied, so later changes to the caller's array show
        /// through.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte[] a)
        {
            NullableFlags = a;
        }

        public NullableAttribute(byte a)
        {
            // The single-byte form wraps its value in a one-element array, so readers always see
            // an array.
            NullableFlags = new[] { a };
        }
    }

    [AttributeUsage(
        AttributeTargets.Delegate
        | AttributeTargets.Method
        | AttributeTargets.Interface
        | AttributeTargets.Class
        | AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte a)
        {
            Flag = a;
        }
    }

    [AttributeUsage(
        AttributeTargets.Module,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int a)
        {
            Version = a;
        }
    }
}
