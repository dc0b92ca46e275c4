namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Polyfill attribute marking read-only types and members.
    /// </summary>
    /// <remarks>
    /// Source: https://github.com/dotnet/runtime/blob/7ce284034785fc039d4d106fb13b2bf121ac93fb/src/libraries/System.Private.CoreLib/src/System/Runtime/CompilerServices/IsReadOnlyAttribute.cs.
    /// </remarks>
    [CodeAnalysis.Embedded]
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = false)]
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
