namespace Lornetec.Utilities.NetStandard.Extensions;

public static class ParentDirExtensions
{
    /// <summary>The folder that holds the file or folder at <paramref name="path"/> ("a/b/c.exe" gives "a/b").</summary>
    public static string GetParentDir(this string path)
    {
        return Path.GetDirectoryName(path);
    }
}
