namespace System.Runtime.CompilerServices;
// This file is used to back-port the new .NET attributes to older .NET versions

[AttributeUsage(AttributeTargets.Parameter)]
internal sealed class CallerArgumentExpressionAttribute(string parameterName)
    : Attribute
{
    /// <summary>
    /// Holds the parameter name given to the attribute; the compiler reads it to pick which
    /// argument's source text to capture.
    /// </summary>
    public string ArgumentExpression { get; } = parameterName;
}
