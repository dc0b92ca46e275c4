namespace Lornetec.Bind.Pdf;

/// <summary>
/// An intentional refusal to edit a page, carrying the reason key the step
/// outcome is reported under.
/// </summary>
internal sealed class RefusedException : Exception
{
    /// <summary>
    /// Reason is the key the outcome reports under; Detail may be null.
    /// </summary>
    public string Reason { get; }
    public string? Detail { get; }

    public RefusedException(string reason, string? detail)
        : base(detail is null ? reason : $"{reason}: {detail}")
    {
        Reason = reason;
        Detail = detail;
    }
}
