using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lornetec.HttpListener.CompareTool.Services;

/// <summary>
/// On-disk implementation of <see cref="ICloudFontLibrary"/>: each family is a directory
/// directly under the root holding its font files.
/// </summary>
public class CloudFontLibrary : ICloudFontLibrary
{
    private static readonly string[] FontExtensions = { ".ttf", ".otf" };
    private readonly string _root;

    public CloudFontLibrary(string root) => _root = root;

    public IReadOnlyList<CloudFontFace> Faces(string family)
    {
        var directory = FamilyDirectory(family);
        // An unknown or invalid family yields an empty list rather than an error.
        if (directory == null)
        {
            return System.Array.Empty<CloudFontFace>();
        }
        // Sorted case-insensitively so the listing order does not depend on what the file system
        // enumerates first.
        return Directory.EnumerateFiles(directory)
            .Where(HasFontExtension)
            .OrderBy(path => path, System.StringComparer.OrdinalIgnoreCase)
            .Select(ToFace)
            .ToList();
    }

    public string? FacePath(string family, string file)
    {
        // Each check short-circuits; a missing family, a bad name, a non-font extension or an
        // absent file all give null.
        if (FamilyDirectory(family) is not { } directory || Subdirectory(directory, file) is not { } path || !HasFontExtension(path) || !File.Exists(path))
        {
            return null;
        }
        return path;
    }

    /// <summary>The family's directory when `family` names one directly under `root`; otherwise nothing.</summary>
    private string? FamilyDirectory(string family)
    {
        if (Subdirectory(_root, family) is not { } path || !System.IO.Directory.Exists(path))
        {
            return null;
        }
        return path;
    }

    /// <summary>
    /// <c>directory/name</c> as an absolute path when `name` is a plain file name of a file or a
    /// directory directly under it; otherwise nothing.
    /// </summary>
    private static string? Subdirectory(string directory, string name)
    {
        // Rejects separators and other invalid characters before combining, so a name can never
        // reach a nested or rooted path.
        if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            return null;
        }

        // Both sides are made absolute so the parent check compares like with like; a relative
        // root would otherwise never equal the combined path's directory.
        var parent = Path.TrimEndingDirectorySeparator(Path.GetFullPath(directory));
        var path = Path.GetFullPath(Path.Combine(parent, name));

        // Accepts only a direct child: "." resolves to the parent itself and is rejected, and any
        // name that resolves elsewhere fails the parent match.
        if (!string.Equals(Path.GetDirectoryName(path), parent, System.StringComparison.OrdinalIgnoreCase) || string.Equals(path, parent, System.StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return path;
    }

    private static bool HasFontExtension(string path) => FontExtensions.Contains(Path.GetExtension(path), System.StringComparer.OrdinalIgnoreCase);

    private static CloudFontFace ToFace(string path)
    {
        var (weight, italic) = OpenTypeFaceStyle.Read(path);
        // Only two styles are reported: a face is either "italic" or "normal".
        return new CloudFontFace(Path.GetFileName(path), weight, italic ? "italic" : "normal");
    }
}
