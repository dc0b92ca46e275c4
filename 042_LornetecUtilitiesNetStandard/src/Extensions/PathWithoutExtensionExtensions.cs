namespace Lornetec.Utilities.NetStandard.Extensions;

public static class PathWithoutExtensionExtensions
{
    /// <summary>The path with its extension and the dot before it removed ("a/b.pdf" gives "a/b"; none leaves it unchanged).</summary>
    public static string GetWithoutExtension(this string path)
    {
        return Path.ChangeExtension(path, null);
    }
}
