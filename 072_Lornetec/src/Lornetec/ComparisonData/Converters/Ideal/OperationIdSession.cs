using System.Collections.Generic;
using System.Globalization;

namespace Lornetec.ComparisonData.Converters.Ideal;

/// <summary>
/// Assigns unique operation ids for one session.
/// </summary>
/// <remarks>
/// Ids are produced from a stable content/shape key with an occurrence counter bound to that key,
/// so the same input yields the same operation ids across runs. Counters are scoped to one session.
/// </remarks>
public sealed class OperationIdSession
{
    /// <summary>
    /// Keys are the full kind-plus-ids strings, so counts are independent per key and grow for the
    /// life of the session.
    /// </summary>
    readonly Dictionary < string, int > _counters = new();

    /// <summary>
    /// Id for a single-token operation of a known kind.
    /// </summary>
    public string ForToken( string kind, string? tokenId )
    {
        // A null token id counts like an empty one, so all such calls for one kind share a
        // counter.
        return Unique( kind + ":" + ( tokenId ?? string.Empty ) );
    }

    /// <summary>
    /// Id for a replace shape: bound to both the deletion and insertion token ids.
    /// </summary>
    public string ForReplacement( string kind, string? deletionTokenId, string? insertionTokenId )
    {
        // The ">" separates the two ids, so a swapped deletion and insertion pair gets a different
        // key.
        return Unique( kind + ":" + ( deletionTokenId ?? string.Empty ) + ">" + ( insertionTokenId ?? string.Empty ) );
    }

    /// <summary>
    /// Id for a move shape: bound to the move name shared between old and new parts.
    /// </summary>
    public string ForMove( string kind, string? moveName )
    {
        return Unique( kind + ":" + ( moveName ?? string.Empty ) );
    }

    string Unique( string key )
    {
        // The first use of a key returns it bare; later uses get a suffix, e.g. "del:t1", then
        // "del:t1#2", "del:t1#3".
        int n = _counters.TryGetValue( key, out int c ) ? c : 0;
        _counters[ key ] = n + 1;
        return n == 0 ? key : key + "#" + ( n + 1 ).ToString( CultureInfo.InvariantCulture );
    }
}
