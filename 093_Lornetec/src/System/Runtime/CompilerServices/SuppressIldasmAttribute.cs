/*
 * Declares an empty sealed marker attribute whose only meaning is its presence.
 */
using System;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Without AttributeUsage, the defaults apply: any target, one use each, inherited.
    /// </summary>
    public sealed class SuppressIldasmAttribute :  Attribute
    {
        public SuppressIldasmAttribute ()
        {
        }
    }
}
