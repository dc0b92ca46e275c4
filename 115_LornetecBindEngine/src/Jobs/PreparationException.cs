/*
 * Signals a failed preparation step with a caller-supplied error key and an optional retryable
 * flag.
 */
namespace Lornetec.Bind.Engine.Jobs;

public sealed class PreparationException : Exception
{
    public PreparationException(string errorKey, string message)
        : base(message)
    {
        ErrorKey = errorKey;
    }

    public string ErrorKey { get; }
    public bool Retryable { get; init; }
}
