using System;

namespace Lornetec.Ioc.Tools
{
    /// <summary>
    /// Marks a settings type whose public properties are all carried as they are (no per-member
    /// annotations); the type's serializer attribute picks the properties up by itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AutoPropertiesAttribute : Attribute
    {
    }
}
