/*
 * Defines an empty sealed attribute, so it carries no data beyond its presence.
 */
namespace System.Runtime.CompilerServices
{
    public sealed class SuppressIldasmAttribute : Attribute { }
}
