/*
 * Empty marker the compiler emits for readonly structs and in parameters.
 */
namespace System.Runtime.CompilerServices;

internal sealed class IsReadOnlyAttribute : Attribute;
