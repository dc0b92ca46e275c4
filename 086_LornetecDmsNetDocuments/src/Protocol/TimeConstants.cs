namespace Lornetec.Protocol.Integrations.Essentials;

/// <summary>
/// Time limits shared by the NetDocuments client integrations.
/// </summary>
public static class TimeConstants
{
    /// <summary>
    /// The longest wait for a client dialog, in milliseconds (one hour): the wait covers the user's
    /// time in the dialog, not just the call.
    /// </summary>
    public const long MAX_WAIT_TIME = 3600000L;
}
