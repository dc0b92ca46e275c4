using System.Runtime.CompilerServices;

internal class Module
{
    /// <summary>
    /// Runs once when this assembly loads, before any of its types are used, so the resolver is in
    /// place first.
    /// </summary>
    [ModuleInitializer]
    internal static void Initialize()
    {
        // NLB001 - Disabled NLB001 to be able to use ModuleInitializer
        ThisAssembly.AddAssemblyResolver();
    }
}
