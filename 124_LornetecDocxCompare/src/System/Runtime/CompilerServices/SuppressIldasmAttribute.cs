/*
 * Declares an empty sealed attribute type that code can apply.
 */
namespace System.Runtime.CompilerServices;

public sealed class SuppressIldasmAttribute : Attribute;
