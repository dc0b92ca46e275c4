#pragma warning restore IDE1006 // Naming Styles

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Reserved to be used by the compiler for tracking metadata.
    /// This attribute should not be used by developers in source code.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Module,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// The compiler supplies the version of the ref safety rules used by the module.
        /// </summary>
        public RefSafetyRulesAttribute(int version)
        {
            Version = version;
        }
    }
}
