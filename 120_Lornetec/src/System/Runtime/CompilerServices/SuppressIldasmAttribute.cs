/*
 * Declares an empty sealed attribute, so applying it only marks its target.
 */
using System;

namespace System.Runtime.CompilerServices;

public sealed class SuppressIldasmAttribute : Attribute
{
}
