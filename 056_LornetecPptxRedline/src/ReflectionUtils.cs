using System.Reflection;

namespace Lornetec.Pptx.Redline;

internal static class ReflectionUtils
{
    /// <summary>
    /// Copy all of the properties from <paramref name="src"/> to <paramref name="dest"/>.
    /// </summary>
    /// <param name="src">The source to copy from.</param>
    /// <param name="dest">The destination to copy to.</param>
    /// <typeparam name="T">The type of the source and destination.</typeparam>
    public static void CopyProperties<T>(T src, T dest)
    {
        // Properties are taken from the static type T, not the runtime type, so properties only on
        // a derived class are not copied.
        var properties = typeof(T)
            .GetProperties()
            .Where(prop => prop is { CanRead: true, CanWrite: true });

        foreach (var property in properties)
        {
            var value = property.GetValue(src, null);
            // A null source value leaves the destination's current value unchanged rather than
            // clearing it.
            if (value != null)
            {
                property.SetValue(dest, value);
            }
        }
    }
}
