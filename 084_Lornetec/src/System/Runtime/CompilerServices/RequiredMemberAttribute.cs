/*
 * Marker the compiler finds by full name to flag types and members declared required.
 */
namespace System.Runtime.CompilerServices;

using System;
using System.ComponentModel;

[EditorBrowsable(EditorBrowsableState.Never)]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct,
	Inherited = false)]
internal sealed class RequiredMemberAttribute : Attribute;
