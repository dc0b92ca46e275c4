namespace System.Runtime.CompilerServices
{
    // this code is needed to use [CallerArgumentExpression(nameof(<name of the variable>))] - polyfill for target frameworks that lack it
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        private readonly string _parameterName;

        /// <summary>
        /// Takes the name of another parameter of the same method, whose source text the compiler
        /// then passes in.
        /// </summary>
        public CallerArgumentExpressionAttribute(string parameterName)
        {
            _parameterName = parameterName;
        }

        public string ParameterName => _parameterName;
    }
}
