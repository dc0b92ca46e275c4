namespace DmsSessions;

/// <summary>
/// A signed-in connection to a DMS server.
/// </summary>
internal interface IDmsSession
{
    bool Connected { get; }

    string UserEmail { get; }
}
