using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Lornetec.ComparisonData.Converters.Ideal;

/// <summary>
/// Produces the stable content/address keys used to pair comparison operations.
/// </summary>
/// <remarks>
/// Keys are deterministic across runs for the same input. Stability is achieved by hashing
/// normalised text / addresses / geometry rather than positional indices.
/// </remarks>
public static class ContentKeyBuilder
{
    /// <summary>
    /// Any run of Unicode whitespace, including tabs and line breaks, counts as one run, so "a\t\n
    /// b" normalises to "a b".
    /// </summary>
    static readonly Regex WhitespaceRun = new( "\\s+", RegexOptions.Compiled );

    /// <summary>Key used for an orphaned-side operation with no match on the other side.</summary>
    public static string Orphan() => "orphan";

    /// <summary>
    /// Normalise text for text-based content keys: lower-case, trimmed, runs of whitespace
    /// collapsed to a single space.
    /// </summary>
    public static string NormalizeText( string? text )
    {
        // Null and empty both yield the empty string, so they produce the same key.
        if ( string.IsNullOrEmpty( text ) )
            { return string.Empty; }

        // Lower-casing uses the invariant culture, so keys do not depend on the machine's culture.
        string t = text.ToLowerInvariant().Trim();
        return WhitespaceRun.Replace( t, " " );
    }

    /// <summary>
    /// Exact text-content key for an operation: a hash of the operation kind together with the
    /// normalised original and modified text. Identical edits produce the same key.
    /// </summary>
    public static string ExactTextKey( string kind, string? normOriginalText, string? normModifiedText )
    {
        // A null text hashes like an empty one, so a pure insertion has an empty original part.
        return "x:" + HashParts( kind, normOriginalText ?? string.Empty, normModifiedText ?? string.Empty );
    }

    /// <summary>
    /// Exact spreadsheet-address key for cell/sheet operations, e.g. a cell at `Sheet1!A5`.
    /// </summary>
    public static string ExactAddressKey( string kind, string? sheet, string? cellAddress )
    {
        return "xa:" + HashParts( kind, sheet!, cellAddress! );
    }

    /// <summary>
    /// Exact region key: built from the page index and the region rectangle in round-trip
    /// notation.
    /// </summary>
    public static string ExactRegionKey( string kind, int pageIndex, Rectangle rectangle )
    {
        // The page index is formatted with the invariant culture so that digits never vary by
        // locale.
        return "lr:" + HashParts( kind, pageIndex.ToString( CultureInfo.InvariantCulture ),
            RectangleKey( rectangle ) );
    }

    static string RectangleKey( Rectangle t )
    {
        // "R" keeps doubles round-trippable, so 0.1 and 0.1000000001 give different keys while
        // equal values always give the same text.
        return string.Join( ",",
            t.Left.ToString( "R", CultureInfo.InvariantCulture ),
            t.Top.ToString( "R", CultureInfo.InvariantCulture ),
            t.Right.ToString( "R", CultureInfo.InvariantCulture ),
            t.Bottom.ToString( "R", CultureInfo.InvariantCulture ) );
    }

    static string HashParts( params string[] parts )
    {
        // The unit separator keeps the part boundaries apart, so ("ab","c") and ("a","bc") hash
        // differently as long as no part holds that character.
        string combined = string.Join( "\u001f", parts );
        using SHA256 sha = SHA256.Create();
        byte[] digest = sha.ComputeHash( Encoding.UTF8.GetBytes( combined ) );
        StringBuilder sb = new( 32 );
        foreach ( byte b in digest )
            { sb.Append( b.ToString( "x2", CultureInfo.InvariantCulture ) ); }

        // Only the first 16 hex characters (64 bits of the 256-bit digest) are kept, which keeps
        // keys short.
        return sb.ToString( 0, 16 );
    }
}
