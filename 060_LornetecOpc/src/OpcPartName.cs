using System.Buffers;
using System.Linq;

namespace Lornetec.Opc;

/// <summary>Represents an ordinary OPC part name.</summary>
public readonly record struct OpcPartName {
    /// <summary>
    /// Characters that must never appear percent-encoded; an escape decoding to one of these is
    /// rejected rather than kept.
    /// </summary>
    static readonly SearchValues<char> Unreserved = SearchValues.Create(
        "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~");

    /// <summary>
    /// Null only for default instances, which is why Value throws and equality and hashing handle
    /// null.
    /// </summary>
    readonly string? value;

    OpcPartName(string value) => this.value = value;

    /// <summary>Gets the value of this instance.</summary>
    /// <remarks>The value is a part name such as <c>/a.xml</c>. It never ends with a <c>/</c> and always starts with a <c>/</c>.</remarks>
    /// <exception cref="InvalidOperationException">This instance is uninitialized.</exception>
    public string Value => value
        ?? throw new InvalidOperationException("Uninitialized OPC part name");

    /// <summary>Gets the value of this instance without the leading <c>/</c>.</summary>
    public string ZipEntryName => Value[1..];

    /// <summary>Gets this part name as a relative URI.</summary>
    public Uri Uri => new(Value, UriKind.Relative);

    /// <summary>Parses the given <see cref="string"/> into an <see cref="OpcPartName"/>.</summary>
    /// <exception cref="OpcPackageException">The name is not a valid OPC part name.</exception>
    public static OpcPartName Parse(string value) {
        if (TryParse(value, out var name)) {
            return name;
        }

        throw new OpcPackageException(
            OpcPackageError.InvalidPartName,
            "Invalid OPC part name",
            OpcPackageException.SafeSubject(value));
    }

    /// <summary>Minimal normalizer for OPC part-name corner cases.</summary>
    public static bool TryParse(string? value, out OpcPartName name) {
        name = default;

        // The length-1 test comes after the leading slash check, so "/" alone is rejected and
        // value[1..] below never yields an empty string.
        if (string.IsNullOrEmpty(value) || value![0] != '/' || value.Length == 1 || value[^1] == '.' || value[^1] == '/' || value.Contains('\\') || value.Contains('?') || value.Contains('#') || value.Any(char.IsControl) || ContainsBareSurrogate(value)) {
            return false; // not start with /, end with ./, or be empty or just "/"
        }

        // Splitting after the leading slash means any empty segment comes from "//"; the trailing
        // slash was already rejected above.
        if (value[1..].Split('/').Any(segment => segment.Length == 0 || segment is "." or ".." || segment[^1] == '.' || char.IsWhiteSpace(segment[0]) || char.IsWhiteSpace(segment[^1]))) {
            return false; // inner empty segments, "." or ".." as segment or trailing dot or leading or trailing white space
        }

        // The non-part check runs on the normalized form, so an encoded spelling of a
        // relationships or content-types name is caught too.
        if (!Normalize(value, out var normalized) || DenotesNonPart(normalized)) {
            return false;
        }

        name = new(normalized);
        return true;
    }

    /// <summary>Compares part names case-insensitively.</summary>
    public bool Equals(OpcPartName other) => StringComparer.OrdinalIgnoreCase.Equals(value, other.value);

    /// <summary>
    /// Hashes with the same case-insensitive comparer as Equals so that equal names hash alike, for
    /// example "/A.xml" and "/a.xml".
    /// </summary>
    public override int GetHashCode() => value is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(value);

    public override string ToString() => value ?? string.Empty;

    internal static bool DenotesNonPart(string value)
        => value.Length > 1 && value[0] == '/' && (IsRelationshipsEntry(value[1..])
            // OPC content types describe part-name extensions, but [Content_Types].xml is not a part; packages store it as a ZIP entry.
            || value.Equals("/[Content_Types].xml", StringComparison.OrdinalIgnoreCase)
            || value.Equals("/%5BContent_Types%5D.xml", StringComparison.OrdinalIgnoreCase));

    /// <summary>Per-segment <c>xx/_rels/*.rels</c> relationship part names. Case-fold matched because we compare case-insensitively</summary>
    internal static bool IsRelationshipsEntry(string zipName) {
        // Only the last two segments count, so "_rels/x.rels" at the root matches and so does
        // "a/b/_rels/c.rels".
        var segments = zipName.Split('/');
        return segments.Length >= 2
            && segments[^2].Equals("_rels", StringComparison.OrdinalIgnoreCase)
            && segments[^1].EndsWith(".rels", StringComparison.OrdinalIgnoreCase);
    }

    // Reject percent-encoded unreserved characters, slashes and NUL, uppercase other escapes
    // and percent-encode characters that may not appear in a part name.
    static bool Normalize(string value, out string normalized) {
        normalized = value;
        var index = 0;
        // Fast path: when no character is '%' or needs encoding, the input string is returned
        // unchanged without a builder.
        while (index < value.Length && value[index] != '%' && !NeedsEncoding(value[index])) {
            ++index;
        }

        if (index == value.Length) {
            return true;
        }

        var builder = new System.Text.StringBuilder(value.Length + 8);
        builder.Append(value, 0, index);
        while (index < value.Length) {
            if (value[index] == '%') {
                // Needs two characters after '%'; "%4" at the end of the input fails instead of
                // reading past the string.
                if (index + 2 >= value.Length || !HexValue(value[index + 1], out var high) || !HexValue(value[index + 2], out var low)) {
                    return false;
                }

                // For example "%2f" gives 0x2F, which is '/', and is rejected; "%c3" gives 0xC3
                // and is kept as "%C3".
                var escaped = (high << 4) | low;
                if (escaped is 0 or '/' or '\\' || escaped < 128 && Unreserved.Contains((char)escaped)) {
                    return false;
                }

                // Only the hex digits are uppercased; the escape itself is never decoded into the
                // output.
                builder.Append('%').Append(char.ToUpperInvariant(value[index + 1])).Append(char.ToUpperInvariant(value[index + 2]));
                index += 3;
            } else if (!NeedsEncoding(value[index])) {
                builder.Append(value[index++]);
            } else {
                var start = index;
                // Consecutive characters are escaped together so that a surrogate pair is UTF-8
                // encoded as one code point; a bare surrogate was already rejected.
                while (index < value.Length && NeedsEncoding(value[index])) {
                    ++index;
                }

                builder.Append(Uri.EscapeDataString(value[start..index]));
            }
        }

        normalized = builder.ToString();
        return true;
    }

    static bool NeedsEncoding(char value)
        => value is ' ' or '"' or '<' or '>' or '[' or ']' or '^' or '`' or '{' or '|' or '}'
            or >= (char)128;

    static bool ContainsBareSurrogate(string value) {
        for (var index = 0; index < value.Length; ++index) {
            if (char.IsHighSurrogate(value[index])) {
                // A high surrogate must be followed directly by a low one; the ++index below skips
                // that low surrogate.
                if (index + 1 == value.Length || !char.IsLowSurrogate(value[index + 1])) {
                    return true;
                }

                ++index;
            } else if (char.IsLowSurrogate(value[index])) {
                return true;
            }
        }

        return false;
    }

    static bool HexValue(char value, out int number) {
        switch (value) {
        case >= '0' and <= '9':
            number = value - '0';
            return true;
        case >= 'A' and <= 'F':
            number = value - 'A' + 10;
            return true;
        case >= 'a' and <= 'f':
            number = value - 'a' + 10;
            return true;
        default:
            number = 0;
            return false;
        }
    }
}
