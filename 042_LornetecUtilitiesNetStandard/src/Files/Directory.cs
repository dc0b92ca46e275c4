using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>
    /// A path to a directory, kept as given. Combine with <c>/</c>: a directory with a sub-directory
    /// gives a directory, a directory with a <see cref="FileName"/> gives a <see cref="FilePath"/>.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(DirectoryTextConverter))]
    public sealed class Directory : IEquatable<Directory>
    {
        private readonly string path;

        public Directory(string path)
        {
            this.path = path ?? throw new ArgumentNullException(nameof(path));
        }

        /// <summary>The last segment of the path.</summary>
        public string Name => Path.GetFileName(this.path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

        public Directory Parent
        {
            get
            {
                var parent = Path.GetDirectoryName(this.path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                return string.IsNullOrEmpty(parent) ? null : new Directory(parent);
            }
        }

        public int Length => this.path.Length;

        public bool Exists => System.IO.Directory.Exists(this.path);

        /// <summary>True when the directory holds no files and no sub-directories.</summary>
        public bool IsEmpty => !System.IO.Directory.EnumerateFileSystemEntries(this.path).Any();

        /// <summary>Creates the directory (and its parents) when missing.</summary>
        public Directory EnsureWritable()
        {
            System.IO.Directory.CreateDirectory(this.path);
            return this;
        }

        /// <summary>Files matching <paramref name="pattern"/>; none when the directory does not exist.</summary>
        public IEnumerable<FilePath> Glob(string pattern, SearchOptions options = SearchOptions.TopDirectoryOnly)
        {
            if (!this.Exists)
            {
                return Enumerable.Empty<FilePath>();
            }

            var searchOption = options == SearchOptions.AllDirectories
                ? SearchOption.AllDirectories
                : SearchOption.TopDirectoryOnly;
            return System.IO.Directory.EnumerateFiles(this.path, pattern, searchOption).Select(p => new FilePath(p));
        }

        public void Delete(bool recursive = true)
        {
            System.IO.Directory.Delete(this.path, recursive);
        }

        public bool Equals(Directory other)
        {
            return other is not null && string.Equals(Normalize(this.path), Normalize(other.path), StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => obj is Directory other && this.Equals(other);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Normalize(this.path));

        public override string ToString() => this.path;

        public static bool operator ==(Directory left, Directory right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Directory left, Directory right) => !(left == right);

        public static Directory operator /(Directory directory, Directory subDirectory)
        {
            return new Directory(Path.Combine(directory.path, subDirectory.path));
        }

        public static FilePath operator /(Directory directory, FileName fileName)
        {
            return new FilePath(Path.Combine(directory.path, fileName.ToString()));
        }

        /// <summary>A file (or relative file path such as "word/document.xml") inside the directory.</summary>
        public static FilePath operator /(Directory directory, string relativeFilePath)
        {
            return new FilePath(Path.Combine(directory.path, relativeFilePath));
        }

        public static implicit operator string(Directory directory) => directory?.path;

        public static explicit operator Directory(string path) => path == null ? null : new Directory(path);

        private static string Normalize(string path) => path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }
}
