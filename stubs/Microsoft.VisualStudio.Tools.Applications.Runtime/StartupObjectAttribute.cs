// Stand-in for the VSTO runtime (Microsoft.VisualStudio.Tools.Applications.Runtime, not served): marks the
// class the VSTO runtime starts as the add-in's entry object.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }
}
