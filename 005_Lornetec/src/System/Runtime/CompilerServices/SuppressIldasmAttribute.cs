/*
 * Declares an empty, sealed attribute type with no members of its own.
 */
using System;

namespace System.Runtime.CompilerServices
{
    public sealed class SuppressIldasmAttribute : Attribute
    {
    }
}
