/*
 * Internal attribute holding one byte, Flag, for classes, structs, methods, interfaces and
 * delegates; it is allowed once per target and is not inherited.
 */
#pragma warning disable 436

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
            AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method |
            AttributeTargets.Interface | AttributeTargets.Delegate,
            AllowMultiple = false,
            Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte b)
        {
            Flag = b;
        }
    }
}
