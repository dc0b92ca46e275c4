/*
 * Declares an internal attribute for parameters only that stores one boolean given at construction
 * and exposes it read-only as Value.
 */
#pragma warning disable recommended

using System;

namespace ParameterSwitches
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(
        AttributeTargets.Parameter,
        Inherited = false)]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class ParameterSwitchAttribute : Attribute
    {
        private readonly bool _parameterValue;

        public bool Value =>
            _parameterValue;

        public ParameterSwitchAttribute(bool parameterValue) =>
            _parameterValue = parameterValue;
    }
}
