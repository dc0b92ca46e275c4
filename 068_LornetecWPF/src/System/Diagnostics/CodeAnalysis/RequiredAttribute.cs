/*
 * Declares attribute types under the namespaces and names the C# compiler looks for, so that
 * required members and caller argument expressions compile against this project.
 */
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Let the compiler know that the constructor sets the required members.
    /// </summary>

    [AttributeUsage(AttributeTargets.Constructor)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class SetsRequiredMembersAttribute : Attribute
    {
        public SetsRequiredMembersAttribute()
        {

        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler places this on types and members declared with required; Inherited is false so
    /// derived types don't pick it up through reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class RequiredMemberAttribute : Attribute
    {
        public RequiredMemberAttribute() { }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        private readonly string parameterName;

        /// <summary>
        /// The string names another parameter of the same method, whose argument source text the
        /// compiler then supplies.
        /// </summary>
        public CallerArgumentExpressionAttribute(string c)
        {
            this.parameterName=c;
        }

        public string ParameterName { get { return parameterName; } }
    }
}
