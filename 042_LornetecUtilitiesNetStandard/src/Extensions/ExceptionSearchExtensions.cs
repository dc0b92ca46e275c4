namespace Lornetec.Utilities.NetStandard.Extensions;

public static class ExceptionSearchExtensions
{
    /// <summary>
    /// Whether the exception, or any exception nested in it (inner exceptions and the inner
    /// exceptions of an <see cref="AggregateException"/>), is a <typeparamref name="T"/>.
    /// </summary>
    public static bool HasException<T>(this Exception exception) where T : Exception
    {
        return exception.GetInnerExceptions().Any(e => e is T);
    }
}
