#if NETFRAMEWORK || NETSTANDARD2_0
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        private readonly string v;
        public CallerArgumentExpressionAttribute(string parameterName)
        {
            v = parameterName;
        }

        public string ParameterName
            => v;
    }
}

#endif
