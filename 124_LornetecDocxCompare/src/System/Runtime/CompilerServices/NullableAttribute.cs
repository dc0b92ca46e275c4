#pragma warning restore IDE1006 // Naming Styles

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Attribute that annotates types and members with nullability information.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Event |
        AttributeTargets.Field |
        AttributeTargets.GenericParameter |
        AttributeTargets.Parameter |
        AttributeTargets.Property |
        AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// Initializes the attribute with a single byte.
        /// </summary>
        public NullableAttribute(byte value)
        {
            // A single value is wrapped so that the flags are always held as an array.
            NullableFlags = new byte[] { value };
        }

        /// <summary>
        /// Initializes the attribute with an array of bytes.
        /// </summary>
        public NullableAttribute(byte[] value)
        {
            // The array is stored as given, including null.
            NullableFlags = value;
        }
    }
}
