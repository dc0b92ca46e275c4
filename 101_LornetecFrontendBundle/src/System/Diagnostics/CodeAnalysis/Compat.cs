/*
 * Declares, in the framework namespaces, the attribute types the C# compiler looks up by full name
 * for required members and CallerArgumentExpression, so those features compile against libraries
 * that do not define them.
 */
namespace System.Diagnostics.CodeAnalysis
{
    // https://learn.microsoft.com/en-us/dotnet/api/system.diagnostics.codeanalysis.setsrequiredmembersattribute
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.AttributeUsage(System.AttributeTargets.Constructor)]
    public sealed class SetsRequiredMembersAttribute : System.Attribute
    {
        /// <summary>
        /// Marks a constructor as setting every required member, so its callers need no object
        /// initializer for those members.
        /// </summary>
        public SetsRequiredMembersAttribute() { }
    }
}

namespace System.Runtime.CompilerServices
{
    // https://learn.microsoft.com/en-us/dotnet/api/system.runtime.compilerservices.requiredmemberattribute?#remarks
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Property | System.AttributeTargets.Field, Inherited = false)]
    internal sealed class RequiredMemberAttribute : System.Attribute
    {
        public RequiredMemberAttribute() { }
    }

    // https://learn.microsoft.com/en-us/dotnet/api/system.runtime.compilerservices.compilerfeaturerequiredattribute?#fields
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    internal sealed class CompilerFeatureRequiredAttribute : System.Attribute
    {
        /// <summary>
        /// The compiler reads featureName from the attribute metadata, so the body does not need to
        /// store it.
        /// </summary>
        public CompilerFeatureRequiredAttribute(string featureName) { }
    }

    // https://learn.microsoft.com/en-us/dotnet/api/system.runtime.compilerservices.callerargumentexpressionattribute
    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : System.Attribute
    {
        /// <summary>
        /// The compiler fills the marked parameter with the source text of the argument passed for
        /// parameterName, e.g. "x &gt; 0".
        /// </summary>
        public CallerArgumentExpressionAttribute(string parameterName)
        {
            this.ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
