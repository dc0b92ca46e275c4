/*
 * Declares, under the names and namespaces the C# compiler looks up, the attributes behind
 * required members and caller argument expressions, so those language features compile in this
 * library. Each is sealed and carries no behaviour of its own; the compiler reads them from
 * metadata.
 */
using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis
{
	/// <summary>
	/// Hidden from IntelliSense and allowed only on constructors, as UndeliverableMessage uses it.
	/// </summary>
	[global::System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	[global::System.AttributeUsage(AttributeTargets.Constructor)]
	public sealed class SetsRequiredMembersAttribute : global::System.Attribute { }
}

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Indicates that compiler support for a particular feature is required for the location where this attribute is applied.
	/// </summary>
	[global::System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true, Inherited = false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1019:DefineAccessorsForAttributeArguments", Justification = ".NET Compiler generated.")]
	[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes", Justification = ".NET Compiler generated.")]
	internal sealed class CompilerFeatureRequiredAttribute(global::System.String featureName) : global::System.Attribute;

	// [CallerArgumentExpression("x")] support
	[AttributeUsage(AttributeTargets.Parameter)]
	internal sealed class CallerArgumentExpressionAttribute : Attribute
	{
		/// <summary>
		/// Name of the parameter whose call-site source text the compiler passes into the annotated
		/// parameter.
		/// </summary>
		private readonly string _ParameterName;

		public CallerArgumentExpressionAttribute(string parameterName)
		{
			_ParameterName = parameterName;
		}

		/// <summary>
		/// Exposes the stored name read-only; it is set only by the constructor.
		/// </summary>
		public string ParameterName => _ParameterName;
	}

	/// <summary>
	/// Attribute used to mark required members of a type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct, Inherited = false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class RequiredMemberAttribute : global::System.Attribute;
}
