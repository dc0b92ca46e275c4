/*
 * Declares an empty, sealed attribute type in the compiler-services namespace.
 */
namespace System.Runtime.CompilerServices
{
    public sealed class SuppressIldasmAttribute : Attribute
    {
        /// <summary>
        /// Takes no arguments and holds no state.
        /// </summary>
        public SuppressIldasmAttribute() { }
    }
}
