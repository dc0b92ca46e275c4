#pragma warning disable IDE0040
#pragma warning disable IDE1006

using System;
using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class SetsRequiredMembersAttribute : Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.Class |
                    AttributeTargets.Struct |
                    AttributeTargets.Property |
                    AttributeTargets.Field,
                    Inherited = false)]
    sealed class RequiredMemberAttribute : Attribute
    {
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    sealed class CompilerFeatureRequiredAttribute : Attribute
    {
        public CompilerFeatureRequiredAttribute(string featureName) { }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    sealed class CallerArgumentExpressionAttribute : Attribute
    {
        private readonly string expressionName;

        /// <summary>
        /// Only stores the name; the compiler supplies the argument's source text by matching this
        /// parameter name.
        /// </summary>
        public CallerArgumentExpressionAttribute(string parameterName) => expressionName = parameterName;
        public string ParameterName => expressionName;
    }
}
