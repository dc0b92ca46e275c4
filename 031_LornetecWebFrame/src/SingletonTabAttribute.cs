/*
 * Marker attribute for classes; subclasses do not inherit it.
 */
using System;

namespace Lornetec.WebFrame
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SingletonTabAttribute : Attribute
    {
    }
}
