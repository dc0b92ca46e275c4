/*
 * Declares two attributes in System namespaces so that code built against libraries lacking them
 * can still use SetsRequiredMembers and CallerArgumentExpression.
 */
using System;
using System.ComponentModel;

namespace System.Diagnostics.CodeAnalysis {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class SetsRequiredMembersAttribute : Attribute {
    }
}

namespace System.Runtime.CompilerServices {
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute {
        /// <summary>
        /// Holds the name of the parameter whose argument text the compiler should capture.
        /// </summary>
        public CallerArgumentExpressionAttribute(string parameterName) {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
