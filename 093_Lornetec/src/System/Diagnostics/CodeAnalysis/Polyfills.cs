/*
 * Declares three attribute types inside framework namespaces. The C# compiler recognizes these
 * attributes by their full names, so code can use them wherever these declarations are in scope.
 */
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Under C# rules, a constructor with this attribute counts as setting every required member,
    /// so callers need no object initializer for them.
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
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class CompilerFeatureRequiredAttribute : Attribute
    {
        /// <summary>
        /// The feature name is accepted but never stored.
        /// </summary>
        public CompilerFeatureRequiredAttribute(string featureName) { }
    }
}

namespace System.Runtime.CompilerServices
{
    [System.AttributeUsage(System.AttributeTargets.Parameter, Inherited=true, AllowMultiple=false)]
    internal sealed class CallerArgumentExpressionAttribute : System.Attribute
    {
        private readonly string _parameterName;

        public CallerArgumentExpressionAttribute(string parameterName)
        {
            _parameterName = parameterName;
        }

        /// <summary>
        /// The compiler matches this name to another parameter of the same method and passes that
        /// argument's source text here.
        /// </summary>
        public string ParameterName => _parameterName;
    }
}
