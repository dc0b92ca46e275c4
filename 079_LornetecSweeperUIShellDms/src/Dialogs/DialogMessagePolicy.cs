using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

/// <summary>
/// The per-dialog trust-boundary policy. A dialog reports its result through messages, so each message is
/// checked against the trusted origin and the message types the dialog expects.
/// </summary>
internal sealed class DialogMessagePolicy
{
    private readonly HashSet<string>? _acceptedTypes;
    private readonly HashSet<string> _terminalTypes;
    private readonly HashSet<string> _cancellationTypes;

    /// <summary>
    /// Creates the policy for one dialog. A <c>null</c> <paramref name="acceptedTypes"/> accepts any non-cancellation type; cancellation types are accepted as terminal without being delivered.
    /// </summary>
    public DialogMessagePolicy(
        Uri trustedOrigin,
        IEnumerable<string>? acceptedTypes,
        IEnumerable<string> terminalTypes,
        IEnumerable<string>? cancellationTypes = null)
    {
        TrustedOrigin = DialogOrigin.Of(trustedOrigin);
        // Type names compare ordinally, so "Done" and "done" are different types.
        _acceptedTypes = acceptedTypes == null ? null : new(acceptedTypes, StringComparer.Ordinal);
        _terminalTypes = new(terminalTypes, StringComparer.Ordinal);
        _cancellationTypes = new(cancellationTypes ?? [], StringComparer.Ordinal);
    }

    /// <summary>Gets the scheme-and-authority origin messages must carry.</summary>
    public Uri TrustedOrigin { get; }

    /// <summary>
    /// Tests one message envelope. Only envelopes carrying the trusted origin are considered, so a page on any
    /// other host can never drive a dialog. When accepted, <paramref name="message"/> is the typed payload to
    /// deliver to the waiting dialog (or <c>null</c> for a cancellation) and <paramref name="terminal"/>
    /// reports whether the dialog must conclude.
    /// </summary>
    /// <param name="envelope">Full message data, an <c>origin</c>-carrying envelope.</param>
    /// <param name="message">Typed payload to deliver when accepted; <c>null</c> for a cancellation.</param>
    public bool TryAccept(JObject envelope, out JObject? message, out bool terminal)
    {
        message = null;
        terminal = false;

        // Exact-origin pinning: the envelope origin must match the dialog's trusted origin, so a page on any
        // other host can never drive any dialog. A missing or sibling-host origin fails the match.
        if (!DialogOrigin.SameOrigin((string?)envelope["origin"], TrustedOrigin))
        {
            return false;
        }

        // Payloads may arrive wrapped in {"origin": ..., "data": ...}; unwrap before reading type.
        var data = envelope["data"] as JObject;
        // The type inside "data" wins over a top-level type. An envelope with neither, or with an
        // empty type, is rejected.
        var type = (string?)data?["type"] ?? (string?)envelope["type"];
        if (string.IsNullOrEmpty(type))
        {
            return false;
        }

        // Cancellation is checked before the accepted set. Even when every type is accepted, a
        // cancellation type concludes the dialog with a null message and is never delivered as a
        // payload.
        if (_cancellationTypes.Contains(type))
        {
            terminal = true;
            return true;
        }

        var accepted = _acceptedTypes == null || _acceptedTypes.Contains(type);
        var isTerminal = _terminalTypes.Contains(type);
        // A type that is terminal but not accepted still returns true. It ends the dialog with
        // message left null.
        if (!accepted && !isTerminal)
        {
            return false;
        }

        terminal = isTerminal;
        if (accepted)
        {
            // An unwrapped envelope is delivered whole, including its origin field.
            message = data ?? envelope;
        }
        return true;
    }
}
