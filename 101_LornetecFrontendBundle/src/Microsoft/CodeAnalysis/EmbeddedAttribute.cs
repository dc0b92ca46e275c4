// Polyfills for C# language features that aren't available in older Unity .NET profiles.
// https://github.com/dotnet/roslyn/blob/main/docs/wiki/Language-Feature-Status.md
//
// Sometimes polyfills are only needed for back-compat scenarios, for example some
// features use caller-side polyfills so only assemblies that are *compiled* against
// System.Range and such will need it.

// currently probably not possible to polyfill nullability, as this is core to the compiler
// https://stackoverflow.com/q/56026104 
// https://github.com/dotnet/roslyn/issues/65166

// https://github.com/dotnet/roslyn/issues/44055/
namespace Microsoft.CodeAnalysis
{
    using System;

    /// <summary>
    /// Internal use only. A synthesized attribute used to track when certain language features (e.g. tuples) are used.
    /// Can also be used to track when our code is being used in a context that uses embedded types. In that scenario,
    /// we cannot directly check for the presence of source-defined type.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
        /// <summary>
        /// Parameterless, so the compiler can apply the attribute with no arguments. It has no
        /// state and adds no behaviour to the types it marks.
        /// </summary>
        public EmbeddedAttribute()
        {
        }
    }
}
