// Polyfills for C# language features that aren't available in older Unity .NET profiles.
// https://github.com/dotnet/roslyn/blob/main/docs/wiki/Language-Feature-Status.md
//
// Sometimes polyfills are only needed for back-compat scenarios, for example some
// features use caller-side polyfills so only assemblies that are *compiled* against
// System.Range and such will need it.

// https://github.com/dotnet/roslyn/issues/44062#issuecomment-645243436
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Module,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// AttributeUsage allows this attribute only on a module, and at most once there. The
        /// version argument gives the ref safety rules the module was compiled with.
        /// </summary>
        public RefSafetyRulesAttribute(int version)
        {
            // Stores the constructor argument unchanged, with no range check.
            this.Version = version;
        }
    }
}
