namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Used to determine if PdfCompareCmd should send a SetPassword response
/// </summary>
public enum PdfLoadResult
{
    /// <summary>
    /// load succeeded
    /// </summary>
    Success,

    /// <summary>
    /// PDF was encrypted and no password was specified (so no retry)
    /// </summary>
    PasswordNeeded,
}
