namespace Lornetec.Dms.Imanage.Auth;


/// <summary>
/// Cancelled has the same values as default and as declining without "don't ask again", so equality
/// checks cannot tell these cases apart.
/// </summary>
public readonly record struct ImanageSystemBrowserConfirmResult(bool Confirmed, bool DontAskAgain)
{
    /// <summary>
    /// Sentinel returned when the user closed/cancelled the confirmation prompt
    /// without making a decision.
    /// </summary>
    public static readonly ImanageSystemBrowserConfirmResult Cancelled = new(false, false);
}

public interface IImanageSystemBrowserConfirmer
{
    ImanageSystemBrowserConfirmResult Confirm(string endpointUrl);

    /// <summary>
    /// Starts waiting for the add-in to deliver a login token. The returned handle
    /// MUST NOT have <see cref="IImanageLoginWaitHandle.Dispose" /> called before
    /// <see cref="Confirm" /> returns: callers dispose the handle once they no longer
    /// need it (i.e. after the token outcome is known).
    /// </summary>
    IImanageLoginWaitHandle BeginWaiting(string endpointUrl)
        => NoopImanageLoginWaitHandle.Instance;
}

/// <summary>
/// Default wait handle used by non-add-in confirmers. Holds nothing to cancel,
/// the caller's polling loop is expected to enforce its own deadline.
/// </summary>
public sealed class NoopImanageLoginWaitHandle : IImanageLoginWaitHandle
{
    /// <summary>
    /// One instance is shared by every caller, and Dispose does nothing, so disposing it repeatedly
    /// is harmless.
    /// </summary>
    public static readonly NoopImanageLoginWaitHandle Instance = new();

    /// <summary>
    /// This token never cancels, so the deadline comes only from the caller.
    /// </summary>
    public System.Threading.CancellationToken CancellationToken =>
        System.Threading.CancellationToken.None;

    public void Dispose()
    {
    }
}
