#if !NET7_0_OR_GREATER
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Parameter)]
internal sealed class CallerArgumentExpressionAttribute : Attribute
{
    private readonly string parameterName;

    public CallerArgumentExpressionAttribute(string parameterName)
    {
        this.parameterName = parameterName;
    }

    public string ParameterName => parameterName;
}
#endif
