using System;
using System.IO;
using System.Linq;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>
    /// A file name without directory: the part before the last dot (<see cref="WithoutExt"/>) and the
    /// extension after it. Equality is ordinal; use <see cref="FileNameComparer.IgnoreCase"/> for
    /// case-insensitive comparison.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(FileNameTextConverter))]
    public record FileName
    {
        // Text after the dot, kept verbatim so extensions outside FileExtension survive a round trip.
        private readonly string extensionText = "";

        public FileName(string withoutExt, FileExtension extension)
        {
            this.WithoutExt = withoutExt ?? "";
            this.Extension = extension;
        }

        private FileName(string withoutExt, string extensionText)
        {
            this.WithoutExt = withoutExt ?? "";
            this.extensionText = extensionText ?? "";
        }

        /// <summary>Same as <see cref="Parse"/>.</summary>
        public FileName(string fileName)
            : this(Parse(fileName))
        {
        }

        public FileName(FileName original)
        {
            this.WithoutExt = original.WithoutExt;
            this.extensionText = original.extensionText;
        }

        /// <summary>The name without the dot and extension.</summary>
        public string WithoutExt { get; init; }

        /// <summary>
        /// The extension; None when the name has no dot, Unknown when the text names no known
        /// extension. Setting it replaces the extension text.
        /// </summary>
        public FileExtension Extension
        {
            get => FileExtensionText.FromText(this.extensionText);
            init => this.extensionText = value.ToExtensionString();
        }

        /// <summary>Number of characters of the full name.</summary>
        public int Length => this.ToString().Length;

        /// <summary>
        /// Splits at the last dot. A name whose only dot is the first character (".gitignore") has
        /// no extension.
        /// </summary>
        public static FileName Parse(string fileName)
        {
            fileName ??= "";
            var dot = fileName.LastIndexOf('.');
            if (dot <= 0)
            {
                return new FileName(fileName, "");
            }

            return new FileName(fileName.Substring(0, dot), fileName.Substring(dot + 1));
        }

        /// <summary>Parses the name after replacing characters Windows does not allow in file names.</summary>
        public static FileName ParseWindowsFriendly(string fileName)
        {
            return Parse(ToWindowsFriendly(fileName));
        }

        public static FileName Create(string withoutExt, FileExtension extension = FileExtension.None)
        {
            return new FileName(withoutExt, extension);
        }

        public FileName WithExtension(FileExtension extension)
        {
            return this with { Extension = extension };
        }

        /// <summary>Appends <paramref name="suffix"/> to the name, before the extension.</summary>
        public FileName WithSuffix(string suffix)
        {
            return this with { WithoutExt = this.WithoutExt + suffix };
        }

        /// <summary>"report.pdf" with index 2 gives "report (2).pdf".</summary>
        public FileName WithDuplicateSuffix(int index)
        {
            return this.WithSuffix($" ({index})");
        }

        /// <summary>
        /// "contract.docx" with version "3" gives "contract (v3).docx"; a comment is appended as
        /// " - comment" inside the brackets. Without a version the name is returned unchanged.
        /// </summary>
        public FileName WithVersionSuffix(string version, string comment = null)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return this;
            }

            var suffix = string.IsNullOrWhiteSpace(comment) ? $" (v{version})" : $" (v{version} - {comment})";
            return this.WithSuffix(suffix);
        }

        /// <summary>Replaces every character Windows does not allow in file names with an underscore.</summary>
        public FileName ToWindowsFriendlyFilename()
        {
            return new FileName(ToWindowsFriendly(this.WithoutExt), ToWindowsFriendly(this.extensionText));
        }

        public FileName ToWindowsFriendlyFileName() => this.ToWindowsFriendlyFilename();

        /// <summary>
        /// Shortens the name without extension so the whole name is at most
        /// <paramref name="maxLength"/> characters; the extension is always kept. With
        /// <paramref name="keepPrefix"/> the start of the name is kept and the end is cut,
        /// otherwise the end is kept and the start is cut.
        /// </summary>
        public FileName TrimToLength(int maxLength, bool keepPrefix = false)
        {
            var surplus = this.Length - maxLength;
            if (surplus <= 0)
            {
                return this;
            }

            var keep = Math.Max(0, this.WithoutExt.Length - surplus);
            var trimmed = keepPrefix
                ? this.WithoutExt.Substring(0, keep)
                : this.WithoutExt.Substring(this.WithoutExt.Length - keep);
            return this with { WithoutExt = trimmed };
        }

        /// <summary>
        /// Like <see cref="TrimToLength"/>, but cuts from the middle of the name so both its start and
        /// its end survive. With an odd number of kept characters, <paramref name="keepPrefix"/> gives
        /// the extra one to the start, otherwise to the end.
        /// </summary>
        public FileName TrimToLengthWithBalancedTrimming(int maxLength, bool keepPrefix = false)
        {
            var surplus = this.Length - maxLength;
            if (surplus <= 0)
            {
                return this;
            }

            var keep = Math.Max(0, this.WithoutExt.Length - surplus);
            var head = keepPrefix ? keep - keep / 2 : keep / 2;
            var tail = keep - head;
            var trimmed = this.WithoutExt.Substring(0, head) + this.WithoutExt.Substring(this.WithoutExt.Length - tail);
            return this with { WithoutExt = trimmed };
        }

        /// <summary>Removes <paramref name="count"/> characters from the end of the name without extension.</summary>
        public FileName TrimLengthBy(int count)
        {
            if (count <= 0)
            {
                return this;
            }

            var keep = Math.Max(0, this.WithoutExt.Length - count);
            return this with { WithoutExt = this.WithoutExt.Substring(0, keep) };
        }

        public override string ToString()
        {
            return this.extensionText.Length == 0 ? this.WithoutExt : this.WithoutExt + "." + this.extensionText;
        }

        internal static string ToWindowsFriendly(string text)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToHashSet();
            return new string((text ?? "").Select(c => invalid.Contains(c) || char.IsControl(c) ? '_' : c).ToArray());
        }
    }
}
