using System;

using Lornetec.Xml;

using Lornetec.Utilities.Collections;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Does nothing. Indicates that ILDASM shouldn't be used to disassemble the code.
    /// </summary>
    public sealed class SuppressIldasmAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SuppressIldasmAttribute()
        {
        }
    }
}
