/*
 * Defines framework attribute types inside this assembly, under their framework namespaces, so
 * code here can use them. RefSafetyRulesAttribute stores the version number it is given.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : Attribute
	{ }
}

// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed partial class RefSafetyRulesAttribute : Attribute
	{
		public readonly int Version;

		public RefSafetyRulesAttribute(int c)
		{
			this.Version = c;
		}
	}
}
