/*
 * Declares attribute types under System namespaces that the C# compiler looks up by full name, so
 * required members, SetsRequiredMembers constructors and CallerArgumentExpression parameters
 * compile in this project; they only carry metadata.
 */
using System;

namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Constructor)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class SetsRequiredMembersAttribute : Attribute
    {
    }
}
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class RequiredMemberAttribute : Attribute
    {
    }
    
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class CompilerFeatureRequiredAttribute : Attribute
    {
        /// <summary>
        /// The feature name passed in is not stored, because the compiler reads the constructor
        /// argument from metadata, not from an instance.
        /// </summary>
        public CompilerFeatureRequiredAttribute(string s)
        {
        }
    }
    
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        private readonly string expression;
        /// <summary>
        /// The compiler is given the name of another parameter here and fills the marked parameter
        /// with the source text of that argument.
        /// </summary>
        public CallerArgumentExpressionAttribute(string s)
        {
            expression = s;
        }

        public string Expression => expression;
    }
}
