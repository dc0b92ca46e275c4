/*
 * Declares attributes in framework namespaces, which the C# compiler matches by full name, so
 * required members and caller argument expressions can be used. The classes only store what their
 * constructors receive.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using System.Runtime.CompilerServices;

namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// On a constructor, this tells the compiler that the constructor sets all required members, so
    /// callers need no object initializer.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.Constructor)]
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
    /// Inherited = false keeps the marker from reaching derived types through reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, Inherited = false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class RequiredMemberAttribute : Attribute
    {
        public RequiredMemberAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        /// <summary>
        /// Names the parameter whose argument source text the compiler passes to the marked
        /// parameter.
        /// </summary>
        private readonly string _parameterName;

        public CallerArgumentExpressionAttribute(string parameterName)
        {
            _parameterName = parameterName;
        }

        public string ParameterName
        {
            get
            {
                return _parameterName;
            }
        }
    }
}
