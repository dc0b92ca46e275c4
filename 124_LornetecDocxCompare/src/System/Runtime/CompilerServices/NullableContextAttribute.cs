#pragma warning restore IDE1006 // Naming Styles

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Attribute that annotates types and members with the default nullability context.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Delegate |
        AttributeTargets.Interface |
        AttributeTargets.Method |
        AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Intializes the attribute with a value from the compiler.
        /// </summary>
        public NullableContextAttribute(byte value)
        {
            // The byte is stored unchanged. It holds the default nullability for the annotated
            // member.
            Flag = value;
        }
    }
}
