/*
 * Defines a parameter attribute, allowed once per parameter, that stores the given parameter name
 * in a read-only property.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        public CallerArgumentExpressionAttribute(string parameterName)
        {
#pragma warning disable CS8618 // CallerArgumentExpressionAttribute is used only for analysis, not at runtime

            this.ParameterName = parameterName;
#pragma warning restore CS8618
        }

#pragma warning disable CS8618 // CallerArgumentExpressionAttribute is used only for analysis, not at runtime

        /// <summary>
        /// Only the constructor sets this, so it holds exactly the string passed in.
        /// </summary>
        public string ParameterName { get; }

#pragma warning restore CS8618
    }
}
