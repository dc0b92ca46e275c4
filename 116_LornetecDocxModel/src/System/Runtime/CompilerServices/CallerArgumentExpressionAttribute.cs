#if NETSTANDARD2_0

namespace System.Runtime.CompilerServices
{
    /// <summary>Indicates that a parameter is to be filled with the expression for the specified parameter.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="CallerArgumentExpressionAttribute"/> class.</summary>
        /// <param name="parameterName">The name of the targeted parameter.</param>
        public CallerArgumentExpressionAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        /// <summary>Gets the target parameter name of the <c><paramref name="ParameterName"/></c> attribute.</summary>
        public string ParameterName { get; }
    }
}

#endif
