using System;

namespace Lornetec.Dms.NetDocuments.NdItems;

/// <summary>
/// Raised when NetDocuments reports a non-success result for a save-as operation.
/// Distinguishes such a rejection from other failures, which are not wrapped.
/// </summary>
public sealed class NetDocsSaveRejectedException : Exception
{
    /// <summary>
    /// The inner exception keeps the original status failure for diagnosis.
    /// </summary>
    public NetDocsSaveRejectedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
