using System;

namespace Lornetec.Opc;

// Per-traversal size counter: checked-overflow addition against the configured traversal ceiling.
// Shared by every traversal's decompression wrapper.
internal sealed class TraversalCounter
{
    readonly long _limit;

    long _total;

    internal TraversalCounter(long limit) => _limit = limit;

    // Counts `bytes` into the traversal total; a checked add converts overflow to LimitExceeded.
    internal void Add(long bytes, string subject)
    {
        try
        {
            // _total is updated before the limit check, so it keeps the over-limit sum after a
            // throw.
            _total = checked(_total + bytes);
        }
        catch (OverflowException exception)
        {
            throw new OpcPackageException(OpcPackageError.LimitExceeded,
                "Traversal size overflow", subject, exception);
        }
        // A total exactly equal to the limit is allowed. Only a strictly larger total throws.
        if (_total > _limit)
        {
            throw new OpcPackageException(OpcPackageError.LimitExceeded,
                "Traversal exceeds configured limit", subject, null);
        }
    }
}
