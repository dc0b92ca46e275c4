/*
 * Carries an error id and message for a failed activation.
 */
namespace Lornetec.Licensing;

public class ActivationErrorResponse
{
    public string? Id { get; set; }

    public string? Message { get; set; }
}
