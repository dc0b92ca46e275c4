/*
 * Internal nullable annotation attribute that can be placed on classes, properties, fields,
 * events, parameters, return values and generic parameters. NullableFlags holds the bytes passed
 * in. The single-byte constructor wraps its value in a one-element array, while the array
 * constructor stores the given array reference itself.
 */
#pragma warning disable 436 // The types 'System.Runtime.CompilerServices.NullableAttribute' and 'Microsoft.CodeAnalysis.EmbeddedAttribute' cannot be embedded because they have already been embedded in another assembly
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field |
            AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue |
            AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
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
}
