namespace Lornetec.Utilities.NetStandard.Extensions;

public static class ExceptionExtensions
{
    /// <summary>
    /// The exception itself followed by every exception nested in it: inner exceptions and, for an
    /// <see cref="AggregateException"/>, each of its inner exceptions, depth first.
    /// </summary>
    public static IEnumerable<Exception> GetInnerExceptions(this Exception exception)
    {
        yield return exception;
        var nested = exception is AggregateException aggregate
            ? aggregate.InnerExceptions
            : (IEnumerable<Exception>)(exception.InnerException is null ? Array.Empty<Exception>() : new[] { exception.InnerException });
        foreach (var inner in nested)
        {
            foreach (var descendant in inner.GetInnerExceptions())
            {
                yield return descendant;
            }
        }
    }
}
