using System;
using System.ComponentModel;
using Microsoft.CodeAnalysis; // ReSharper disable once CheckNamespace

namespace System.Runtime.CompilerServices
{
	/// <summary>Used to indicate to the compiler that a readonly struct method won't modify any contained field.</summary>
	[Microsoft.CodeAnalysis.Embedded]
	internal sealed class IsReadOnlyAttribute : Attribute
	{
	}

	/// <summary>Specifies that a type has required members or that a member is required.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct, Inherited = false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class RequiredMemberAttribute : Attribute { }

	/// <summary>Marks the target parameter as a caller argument expression and identifies the related parameter.</summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	internal sealed class CallerArgumentExpressionAttribute : System.Attribute
	{
		/// <summary>
		/// The compiler fills the marked parameter with the source text of the argument given for
		/// parameterName.
		/// </summary>
		public CallerArgumentExpressionAttribute(string parameterName)
		{
			ParameterName = parameterName;
		}

		/// <summary>Gets the name of the related parameter.</summary>
		public string ParameterName { get; }
	}
}
