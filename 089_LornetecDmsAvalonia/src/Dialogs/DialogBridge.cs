/*
 * Forwards JSON strings to a callback and decides which posted dialog messages to accept.
 * DialogBridge only hands each string it is given to the callback supplied at construction.
 * DialogMessagePolicy checks a parsed envelope against a trusted origin, then classifies its type
 * string. A type can be rejected, accepted with a message, or flagged terminal, and the caller
 * learns which through the out parameters.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Avalonia.Dialogs;

public sealed class DialogBridge
{
    public const string ObjectName = "lornetecDialogBridge";

    private readonly Action<string> _onMessage;

    internal DialogBridge(Action<string> onMessage)
        => _onMessage = onMessage;

    public void Post(string json)
        => _onMessage(json);
}

/// <summary>
/// Accepts origin-mounted dialog messages by exact type and cancellation signal.
/// </summary>
internal sealed class DialogMessagePolicy
{
    private readonly HashSet<string> _acceptedTypes;
    private readonly HashSet<string> _terminalTypes;
    private readonly HashSet<string> _cancellationTypes;

    /// <summary>
    /// Type matching is ordinal and case-sensitive. A null acceptedTypes accepts every type, a null
    /// cancellationTypes becomes an empty set, and terminalTypes must be non-null.
    /// </summary>
    public DialogMessagePolicy(
        Uri trustedOrigin,
        IEnumerable<string> acceptedTypes,
        IEnumerable<string> terminalTypes,
        IEnumerable<string> cancellationTypes = null)
    {
        TrustedOrigin = DialogOrigin.Of(trustedOrigin);
        _acceptedTypes = acceptedTypes == null
            ? null
            : new HashSet<string>(acceptedTypes, StringComparer.Ordinal);
        _terminalTypes = new HashSet<string>(terminalTypes, StringComparer.Ordinal);
        _cancellationTypes = new HashSet<string>(
            cancellationTypes ?? Array.Empty<string>(),
            StringComparer.Ordinal);
    }

    public Uri TrustedOrigin { get; }

    public bool TryAccept(JObject envelope, out JObject message, out bool terminal)
    {
        message = null;
        terminal = false;
        // A missing, relative or unparseable origin fails this check the same way a foreign origin
        // does.
        if (!DialogOrigin.SameOrigin(envelope["origin"]?.Value<string>(), TrustedOrigin))
        {
            return false;
        }

        JObject data = envelope["data"] as JObject;

        // The type is taken from the nested data object first, so {"type":"a","data":{"type":"b"}}
        // yields "b".
        string type = data?["type"]?.Value<string>()
            ?? envelope["type"]?.Value<string>();
        if (string.IsNullOrEmpty(type))
        {
            return false;
        }

        // Cancellation types are checked before the accepted list: the result is true and
        // terminal, with message left null.
        if (_cancellationTypes.Contains(type))
        {
            terminal = true;
            return true;
        }

        bool accept = _acceptedTypes == null || _acceptedTypes.Contains(type);
        bool isTerminal = _terminalTypes.Contains(type);
        if (!accept && !isTerminal)
        {
            return false;
        }

        // A type that is terminal but not accepted returns true with terminal set and message
        // null.
        terminal = isTerminal;
        if (accept)
        {
            // If there is no data object, the whole envelope is returned as the message.
            message = data ?? envelope;
        }

        return true;
    }
}
