using System;
using System.Runtime.CompilerServices;

namespace Microsoft.CodeAnalysis
{
	/// <summary>
	/// The compiler recognizes this marker by its full name. It has no members.
	/// </summary>
	internal sealed class EmbeddedAttribute : Attribute { }
}

#pragma warning disable IDE0130, IDE1006
namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// This attribute is a C# compiler contract to mark a structure as readonly.
	/// </summary>
	internal sealed class IsReadOnlyAttribute : Attribute { }

	/// <summary>
	/// Specifies the version of the ref safety rules to be used by ref fields or unsafe ref fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed class RefSafetyRulesAttribute : Attribute
	{
		/// <summary>
		/// Holds the version number as given to the constructor.
		/// </summary>
		public readonly int Version;

		/// <summary>Initializes a new instance of the <see cref="RefSafetyRulesAttribute" /> class.</summary>
		public RefSafetyRulesAttribute(int version) => Version = version;
	}
}
