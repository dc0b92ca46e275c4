#if NETSTANDARD2_0 || NETFRAMEWORK
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>Specifies that this method will never return.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    [DebuggerNonUserCode]
    [ExcludeFromCodeCoverage]
    internal sealed class DoesNotReturnAttribute : Attribute { }
}
#endif
