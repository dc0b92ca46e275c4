using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool
{
    public static class ExceptionCancellationExtensions
    {
        /// <summary>
        /// Whether the exception comes from a cancellation: it, or an exception nested in it, is an
        /// <see cref="OperationCanceledException"/> (which includes <see cref="TaskCanceledException"/>).
        /// </summary>
        public static bool IsCancellation(this Exception exception)
        {
            return exception.HasException<OperationCanceledException>();
        }
    }
}
