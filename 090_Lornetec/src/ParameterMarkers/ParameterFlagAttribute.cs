/*
 * Declares an internal attribute for parameters only that holds one boolean, fixed at construction
 * and read through Flag; Inherited is false, so overrides do not pick it up.
 */
#pragma warning disable recommended

using System;

namespace ParameterMarkers
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(
        AttributeTargets.Parameter,
        Inherited = false)]
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class ParameterFlagAttribute : Attribute
    {
        private readonly bool _parameterValue;

        public bool Flag =>
            _parameterValue;

        public ParameterFlagAttribute(bool parameterValue) =>
            _parameterValue = parameterValue;
    }
}
