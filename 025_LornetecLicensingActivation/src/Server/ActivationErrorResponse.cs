/*
 * Error details, either read from the server's JSON or filled in locally.
 */
namespace Lornetec.Licensing.Activation.Server;

internal sealed class ActivationErrorResponse
{
    public string Id { get; init; } = null!;

    public string Message { get; init; } = null!;
}
