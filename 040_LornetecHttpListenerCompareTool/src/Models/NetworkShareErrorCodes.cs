namespace Lornetec.HttpListener.CompareTool.Models;

/// <summary>
/// Known network share error codes.
/// </summary>
public static class NetworkShareErrorCodes
{
    /// <summary>
    /// User consent required for network share access.
    /// </summary>
    public const string ConsentRequired = "NETWORK_SHARE_CONSENT_REQUIRED";

    /// <summary>
    /// User refused to allow network share access.
    /// </summary>
    public const string Refused = "NETWORK_SHARE_REFUSED";

    /// <summary>
    /// Check if an error code is a network share-related error code.
    /// </summary>
    public static bool IsNetworkShareErrorCode(string errorCode)
    {
        // Only the two exact constant values match; anything else, including a MIP code or null,
        // returns false, so the two error families stay separate.
        return errorCode is ConsentRequired or Refused;
    }
}
