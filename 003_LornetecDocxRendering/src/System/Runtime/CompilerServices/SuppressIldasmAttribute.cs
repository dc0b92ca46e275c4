/*
 * Declares an attribute type whose only member is a parameterless constructor.
 */
namespace System.Runtime.CompilerServices {
    public sealed class SuppressIldasmAttribute : Attribute {
        public SuppressIldasmAttribute() {}
    }
}
