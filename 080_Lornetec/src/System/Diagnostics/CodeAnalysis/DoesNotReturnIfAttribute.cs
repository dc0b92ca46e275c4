#if NETSTANDARD2_0 || NETFRAMEWORK
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>Specifies that this method will never return if the associated Boolean parameter has the specified value.</summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    [DebuggerNonUserCode]
    [ExcludeFromCodeCoverage]
    internal sealed class DoesNotReturnIfAttribute : Attribute
    {
        /// <summary>Gets the condition parameter value.</summary>
        public bool ParameterValue { get; }

        /// <summary>Initializes the attribute with the specified parameter value.</summary>
        /// <param name="parameterValue">The condition parameter value. Code after the method will be considered unreachable by diagnostics if the argument to the associated parameter matches this value.</param>
        public DoesNotReturnIfAttribute(bool parameterValue)
        {
            ParameterValue = parameterValue;
        }
    }
}
#endif
