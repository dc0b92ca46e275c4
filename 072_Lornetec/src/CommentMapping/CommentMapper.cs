/*
 * Turns raw comments into CommentDetails overlays that keep only their text-level sub-operations.
 * ConvertComments hands each comment to Map, and Map passes each of its raw operations through
 * MapRawOperation, which builds the operation with OperationFactory and discards it unless its
 * kind is in TextSubOperationKinds. The same OperationIdSession goes to every factory call, so its
 * per-key counters span all comments of one conversion.
 */
using System.Collections.Generic;
using Lornetec.ComparisonData.Converters.Docx;
using Lornetec.ComparisonData.Converters.Ideal;
using Operations;

namespace CommentMapping;

/// <summary>
/// Converts raw comments into <see cref="CommentDetails"/> overlays.
/// </summary>
static class CommentMapper
{
    /// <summary>
    /// Kinds kept as comment sub-operations. The default string comparer is ordinal and
    /// case-sensitive, so any other kind, including a differently cased one, is dropped.
    /// </summary>
    static readonly HashSet < string > TextSubOperationKinds = new()
    {
        "match", "insertion", "deletion", "replacement", "modification", "inline-sub-match",
    };

    static bool IsTextSubOperation( ComparisonOperation t )
    {
        return TextSubOperationKinds.Contains( t.Kind );
    }

    static ComparisonOperation? MapRawOperation( RawOperation t, OperationIdSession ids )
    {
        // Each raw operation is paired with a "main" part whose id is null before the factory
        // builds it.
        ComparisonOperation? op = OperationFactory.CreateOperation(
            new RawOperationPartPair { Operation = t, Part = new RawPart { Id = null, PartType = "main" } }, ids );

        // A null from the factory and a kind outside the set both come back as null, and Map skips
        // either one.
        return op != null && IsTextSubOperation( op ) ? op : null;
    }

    static CommentDetails Map( RawComment t, OperationIdSession ids )
    {
        List < ComparisonOperation > subs = new();
        // A comment with null Operations gets an empty SubOperations list rather than null.
        foreach ( RawOperation raw in t.Operations ?? new List < RawOperation >() )
        {
            ComparisonOperation? op = MapRawOperation( raw, ids );
            if ( op != null )
                { subs.Add( op ); }
        }

        return new CommentDetails
        {
            Id = t.Id,
            Date = t.Date,
            Author = t.Author,
            Initials = t.Initials,
            TokenId = t.TokenId,
            SubOperations = subs,
            ThreadRootId = t.ThreadRootId,
            Resolved = t.Resolved == true ? true : null,
        };
    }

    public static List < CommentDetails > ConvertComments( List < RawComment >? rawComments, OperationIdSession ids )
    {
        List < CommentDetails > comments = new();
        // Null input gives an empty list, not null.
        if ( rawComments == null )
            { return comments; }

        foreach ( RawComment raw in rawComments )
            { comments.Add( Map( raw, ids ) ); }

        return comments;
    }
}
