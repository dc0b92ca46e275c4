namespace Lornetec.Utilities.NetStandard.Extensions;

public static class CancellationTokenExtensions
{
    /// <summary>
    /// A token that is cancelled as soon as either token is cancelled. When one of them can never
    /// be cancelled the other is returned as is.
    /// </summary>
    public static CancellationToken Or(this CancellationToken token, CancellationToken other)
    {
        if (!token.CanBeCanceled)
            return other;
        if (!other.CanBeCanceled)
            return token;
        return CancellationTokenSource.CreateLinkedTokenSource(token, other).Token;
    }

    /// <summary>As <see cref="Or(CancellationToken, CancellationToken)"/>; a missing token never cancels.</summary>
    public static CancellationToken Or(this CancellationToken? token, CancellationToken other)
    {
        return (token ?? CancellationToken.None).Or(other);
    }
}
