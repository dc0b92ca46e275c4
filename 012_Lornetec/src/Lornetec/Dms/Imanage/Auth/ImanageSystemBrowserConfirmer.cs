namespace Lornetec.Dms.Imanage.Auth;

using System;
using System.Threading;

#pragma warning disable SA1649, SA1402 // iManage‑specific types; file-per-type is intentionally relaxed

/// <summary>
/// Describes how the user reacted to the system‑browser confirmation popup.
/// </summary>
/// <param name="Confirmed">
/// Whether the user confirmed. False when the user canceled or when the dialog auto-dismissed
/// because their token poll succeeded first.
/// </param>
/// <param name="DontAskAgain">
/// Whether the user checked the "Don't ask again" box. Only meaningful when
/// <paramref name="Confirmed"/> is true.
/// </param>
public readonly record struct ImanageSystemBrowserConfirmResult(
    bool Confirmed,
    bool DontAskAgain)
{
    /// <summary>
    /// Same as default(ImanageSystemBrowserConfirmResult): Confirmed and DontAskAgain are both
    /// false. A cancel and an auto-dismiss give this same value, since the result has no field that
    /// tells them apart.
    /// </summary>
    public static readonly ImanageSystemBrowserConfirmResult Cancelled = new(false, false);
}

/// <summary>
/// Displays a "just connected" style confirmation prompt in response to an implicit system‑browser OAuth
/// roundtrip (e.g. iManage Work). Implementations should return as soon as the user clicks a button; the caller
/// holds the returned result and tears down any currently open prompts.
/// </summary>
public interface IImanageSystemBrowserConfirmer
{
    /// <summary>
    /// Shows a prompt informing the user that they've just connected to the supplied endpoint, asking the user to
    /// stay connected. Blocks until the user interacts with one of the prompt's actions.
    /// </summary>
    /// <param name="endpointUrl">The endpoint URL that was authenticated.</param>
    ImanageSystemBrowserConfirmResult Confirm(string endpointUrl);

    /// <summary>
    /// Optional. Last-resort probe for completion, used when neither the receiver nor the polling path fired.
    /// Implementations can drive this token directly out-of-band (a cancellation callback, a date-gated poll in
    /// the dialog loop, or synchronously from the calling thread) so the abort can happen even when the UI
    /// dispatcher is blocked. The returned token is signaled by whichever path reaches completion first.
    /// </summary>
    /// <param name="endpointUrl">The endpoint URL that was confirmed.</param>
    public IImanageLoginWaitHandle BeginWaiting(string endpointUrl) => NoopImanageLoginWaitHandle.Instance;
}

/// <summary>
/// No-op handle returned by the default <see cref="IImanageSystemBrowserConfirmer.BeginWaiting"/> implementation.
/// The token never cancels.
/// </summary>
public sealed class NoopImanageLoginWaitHandle : IImanageLoginWaitHandle, IDisposable
{
    /// <summary>
    /// One shared instance serves every caller of the default BeginWaiting, which works because it
    /// holds no state. Its token is CancellationToken.None, so nothing waiting on it is ever woken
    /// by this handle and must finish through another path. Dispose does nothing, so disposing the
    /// shared instance repeatedly has no effect.
    /// </summary>
    public static readonly NoopImanageLoginWaitHandle Instance = new();

    /// <inheritdoc />
    public CancellationToken CancellationToken => CancellationToken.None;

    /// <inheritdoc />
    public void Dispose()
    {
    }
}

#pragma warning restore SA1649, SA1402
