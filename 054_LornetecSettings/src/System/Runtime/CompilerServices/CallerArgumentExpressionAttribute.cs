/*
 * Declares the attribute the C# compiler reads to fill the marked string parameter with the
 * caller's source text of another argument.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        /// <summary>
        /// Name of the parameter whose argument text is captured; set once in the constructor and
        /// exposed through ParameterName.
        /// </summary>
        private readonly string parameterName;

        public CallerArgumentExpressionAttribute(string parameterName)
        {
            this.parameterName = parameterName;
        }

        public string ParameterName => parameterName;
    }
}
