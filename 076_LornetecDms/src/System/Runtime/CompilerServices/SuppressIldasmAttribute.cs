/*
 * Declares a sealed attribute with no data, usable only as a marker.
 */
namespace System.Runtime.CompilerServices;

public sealed class SuppressIldasmAttribute
	: global::System.Attribute
{
    public SuppressIldasmAttribute()
    {
    }
}
