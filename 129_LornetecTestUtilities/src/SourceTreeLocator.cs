using System;
using System.IO;

namespace Lornetec.TestUtilities
{
    /// <summary>
    /// Locates a .NET package's source tree from a test process's own output directory. Test
    /// processes report the directory they were built into (bin/Debug/...); source-tree
    /// assertions walk up to the enclosing `bin` and beyond to the package project directory,
    /// decoupling them from both the configuration and any absolute checkout path.
    /// </summary>
    public static class SourceTreeLocator
    {
        /// <summary>The package project directory: the ancestor of `testDirectory` above its `bin` directory.</summary>
        public static string ProjectDir(string testDirectory)
        {
            // Walks up to the nearest ancestor named exactly "bin", so any configuration or target
            // folder below it works.
            var directory = new DirectoryInfo(testDirectory);
            while (directory != null && directory.Name != "bin")
                directory = directory.Parent;
            // Throws when there is no "bin" ancestor, or when "bin" is a root with no parent.
            if (directory?.Parent == null)
                throw new InvalidOperationException($"No 'bin' ancestor of {testDirectory}; cannot locate the source tree.");
            return directory.Parent.FullName;
        }

        /// <summary>The package project directory joined with `leaf` segments.</summary>
        public static string SourceDir(string testDirectory, params string[] leaf)
        {
            // Puts the project directory in front of the leaf segments for a single Path.Combine
            // call. With no leaves, this returns the project directory itself.
            var parts = new string[leaf.Length + 1];
            parts[0] = ProjectDir(testDirectory);
            Array.Copy(leaf, 0, parts, 1, leaf.Length);
            return Path.Combine(parts);
        }
    }
}
