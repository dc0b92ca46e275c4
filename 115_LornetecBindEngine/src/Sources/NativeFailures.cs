/*
 * Two exception types that carry a message; one can also wrap an inner cause.
 */
namespace Lornetec.Bind.Engine.Sources;

public sealed class DestinationFailedException(string message, Exception? inner = null) : Exception(message, inner);

public sealed class NoMailClientException(string message) : Exception(message);
