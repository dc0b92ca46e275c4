/*
 * Declares an empty internal marker attribute, with the warning about never-instantiated internal
 * classes suppressed.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Allow defining RequiredAttribute in System.Runtime.CompilerServices.")]
	internal sealed class EmbeddedAttribute : global::System.Attribute;
}
