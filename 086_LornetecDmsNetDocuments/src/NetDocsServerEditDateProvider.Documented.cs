using System;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetDocuments.Adapters;

namespace Lornetec.Dms.NetDocuments;

/// <summary>
/// Provides the server edit date for NetDocs files.
/// </summary>
public sealed class NetDocsServerEditDateProvider : IServerEditDateProvider
{
    /// <summary>
    /// Recognises files only by their descriptor type, so any other IInputFile goes to another
    /// provider.
    /// </summary>
    public bool CanHandle(IInputFile file) => file is NetDocsFileDescriptor;

    public bool TryGetServerEditUtc(IInputFile file, out DateTime utc)
    {
        // Reports no edit time for every file; callers must check the false result before using
        // utc.
        utc = default;
        return false;
    }
}
