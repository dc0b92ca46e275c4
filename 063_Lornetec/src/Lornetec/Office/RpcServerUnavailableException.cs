/*
 * Wraps a COM failure under a fixed friendly message about an unavailable RPC server, and keeps
 * the COM error's message as the technical text for diagnostics.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Lornetec.Office;

[Serializable]
public sealed class RpcServerUnavailableException : OfficeException
{
    public RpcServerUnavailableException(COMException innerException)
        : base("The RPC server is unavailable.", innerException)
    {
    }

    private RpcServerUnavailableException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }
}
