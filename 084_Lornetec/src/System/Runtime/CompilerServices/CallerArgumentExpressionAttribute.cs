namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Allows capturing of the expressions passed(ed) to a method.
	/// </summary>
	/// <remarks>
	/// Intended to assist in the generation of ArgumentException text in argument validation checks.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Parameter)]
	internal sealed class CallerArgumentExpressionAttribute : Attribute
	{
		private readonly string _methodParameterName;

		/// <summary>
		/// Initializes a new instance of the <see cref="CallerArgumentExpressionAttribute"/> class.
		/// </summary>
		/// <param name="parameterName">The name of targeted parameter.</param>
		public CallerArgumentExpressionAttribute(string parameterName) => _methodParameterName = parameterName;

		/// <summary>
		/// Gets the target parameter name of the CallerArgumentExpression.
		/// </summary>
		/// <value>The name of the targeted parameter of the CallerArgumentExpression.</value>
		public string ParameterName => _methodParameterName;
	}
}
