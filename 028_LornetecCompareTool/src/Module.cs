/// <summary>
/// Provides an initialization hook that does nothing when called.
/// </summary>
internal class Module
{
    internal static void Initialize()
    {
    }
}
