using System.Globalization;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>
/// Offset paging over a snapshot's ordered list: the cursor an answer hands out is the
/// offset of the next page, and the total tells a caller when it has everything.
/// </summary>
internal static class Paging
{
    /// <summary>One page of an ordered list, in order.</summary>
    public static Page<T> Page<T>(IReadOnlyList<T> items, string? cursor, int limit, int revision)
    {
        // A zero or negative limit is refused as invalidRequest.
        if (limit <= 0)
            throw new BindQueryException("invalidRequest", new Dictionary<string, object?> { ["limit"] = limit });
        // A null, unparsable, zero or negative cursor starts at offset 0.
        var offset = int.TryParse(cursor, NumberStyles.Integer, CultureInfo.InvariantCulture, out var o) && o > 0 ? o : 0;
        // For example, with 25 items, limit 10 and offset 20, next is 30, so no cursor is
        // returned.
        var next = offset + limit;
        return new Page<T>
        {
            Items = items.Skip(offset).Take(limit).ToList(),
            Total = items.Count,
            Next = next < items.Count ? next.ToString(CultureInfo.InvariantCulture) : null,
            Revision = revision,
        };
    }
}
