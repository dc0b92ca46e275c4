using System;

namespace Lornetec.Ioc;

/// <summary>Names the IoC module that an assembly contributes.</summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class ModuleAttribute : Attribute
{
    public ModuleAttribute(Type moduleType)
    {
        ModuleType = moduleType;
    }

    public Type ModuleType { get; }
}
