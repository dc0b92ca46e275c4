/*
 * Supplies, by their full names, the attribute types the C# compiler needs for required members
 * and caller-argument-expression parameters, so these language features compile on targets whose
 * runtime libraries do not define them. The types have no behaviour of their own; the compiler
 * only checks that they exist.
 */
using System;
using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Public, unlike the other polyfills here, and hidden from editor completion.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class SetsRequiredMembersAttribute : Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
    internal sealed class RequiredMemberAttribute : Attribute
    {
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    internal sealed class CompilerFeatureRequiredAttribute : Attribute
    {
        /// <summary>
        /// The feature name is accepted but not stored, because the compiler only needs the
        /// constructor argument written into metadata.
        /// </summary>
        public CompilerFeatureRequiredAttribute(string featureName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        /// <summary>
        /// Holds the parameter name whose argument text the compiler captures into the attributed
        /// parameter.
        /// </summary>
        private readonly string parameterName;

        public CallerArgumentExpressionAttribute(string parameterName)
        {
            this.parameterName = parameterName;
        }

        public string ParameterName => parameterName;
    }
}
