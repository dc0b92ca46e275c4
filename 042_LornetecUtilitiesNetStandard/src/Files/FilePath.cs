using System;
using System.IO;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>
    /// A path to a file, kept exactly as given (no normalisation). Two paths are equal when their
    /// text is equal ignoring case, as on Windows file systems.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(FilePathTextConverter))]
    public sealed class FilePath : IEquatable<FilePath>, IComparable<FilePath>
    {
        private readonly string path;

        public FilePath(string path)
        {
            this.path = path ?? throw new ArgumentNullException(nameof(path));
        }

        /// <summary>The file name part (after the last directory separator).</summary>
        public FileName Name => FileName.Parse(Path.GetFileName(this.path));

        public FileExtension Extension => this.Name.Extension;

        /// <summary>The containing directory, or null when the path has none.</summary>
        public Directory Parent
        {
            get
            {
                var parent = Path.GetDirectoryName(this.path);
                return string.IsNullOrEmpty(parent) ? null : new Directory(parent);
            }
        }

        /// <summary>Number of characters of the whole path.</summary>
        public int Length => this.path.Length;

        public bool Exists => File.Exists(this.path);

        /// <summary>The same file with another name in the same directory.</summary>
        public FilePath WithFileName(FileName fileName)
        {
            var parent = this.Parent;
            return parent == null ? new FilePath(fileName.ToString()) : parent / fileName;
        }

        /// <summary>The same file with its name changed by <paramref name="rename"/>.</summary>
        public FilePath WithFileName(Func<FileName, FileName> rename)
        {
            return this.WithFileName(rename(this.Name));
        }

        public FilePath WithExtension(FileExtension extension)
        {
            return this.WithFileName(this.Name.WithExtension(extension));
        }

        /// <summary>
        /// Shortens the file name (never the directory or the extension) so the whole path is at most
        /// <paramref name="maxLength"/> characters. The start of the name is kept.
        /// </summary>
        public FilePath TrimToLength(int maxLength)
        {
            var surplus = this.Length - maxLength;
            if (surplus <= 0)
            {
                return this;
            }

            var name = this.Name;
            return this.WithFileName(name.TrimToLength(name.Length - surplus, keepPrefix: true));
        }

        /// <summary>Creates the containing directory if it is missing, so the file can be written.</summary>
        public FilePath EnsureWritable()
        {
            this.Parent?.EnsureWritable();
            return this;
        }

        public void CopyTo(FilePath target, bool overwrite = false)
        {
            File.Copy(this.path, target.path, overwrite);
        }

        public void Delete()
        {
            File.Delete(this.path);
        }

        /// <summary>The path with forward slashes as separators.</summary>
        public string AsPosix()
        {
            return this.path.Replace('\\', '/');
        }

        public bool Equals(FilePath other)
        {
            return other is not null && string.Equals(this.path, other.path, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => obj is FilePath other && this.Equals(other);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.path);

        public int CompareTo(FilePath other) => StringComparer.OrdinalIgnoreCase.Compare(this.path, other?.path);

        public override string ToString() => this.path;

        public static bool operator ==(FilePath left, FilePath right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(FilePath left, FilePath right) => !(left == right);

        public static implicit operator string(FilePath filePath) => filePath?.path;

        public static implicit operator FilePath(string path) => path == null ? null : new FilePath(path);
    }
}
