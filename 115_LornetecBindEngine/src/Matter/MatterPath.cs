namespace Lornetec.Bind.Engine.Matter;

/// <summary>Path identity for this node's artifact store.</summary>
internal static class MatterPath
{
    /// <summary>SQLite collation used by indexed path columns.</summary>
    public const string Collation = "MATTER_PATH";
    /// <summary>String comparison for this host's filesystem.</summary>
    public static readonly StringComparison Comparison =
        OperatingSystem.IsWindows() || OperatingSystem.IsMacOS()
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;
    /// <summary>String comparer for this host's filesystem.</summary>
    public static readonly StringComparer Comparer = StringComparer.FromComparison(Comparison);
    /// <summary>Compares normalized absolute paths with filesystem identity.</summary>
    public static bool Same(string? a, string? b) => a != null && b != null && Comparer.Equals(a, b);
    /// <summary>Normalizes a path to its absolute filesystem spelling.</summary>
    public static string Full(string path)
    {
        // Relative segments resolve against the current directory.
        var full = Path.GetFullPath(path);
        // Extended-length prefixes are stripped so a file has one spelling. "\\?\UNC\srv\share\a"
        // drops 8 prefix characters and regains 2, giving "\\srv\share\a".
        if (full.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase))
            return @"\\" + full[8..];
        // "\\?\C:\a" becomes "C:\a".
        return full.StartsWith(@"\\?\", StringComparison.Ordinal) ? full[4..] : full;
    }
}
