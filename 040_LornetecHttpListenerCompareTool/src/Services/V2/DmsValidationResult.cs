/*
 * Outcome of checking a DMS URL; the required members must be set when the object is created,
 * while the tenant fields are optional.
 */
namespace Lornetec.HttpListener.CompareTool.Services.V2;

public class DmsValidationResult
{
    public required string Url { get; set; }
    public required bool Accessible { get; set; }
    public required DmsValidationFailureReason Reason { get; set; }
    public required string Details { get; set; }
    public string? CurrentTenant { get; set; }
    public string? FileTenant { get; set; }
}
