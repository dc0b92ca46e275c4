namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
///     Which DMS host a clean is sourced from. Drives the initialize/sign-in ready gate
///     (<see cref="IDmsReadyGate" />) ahead of grabbing files off a DMS page.
/// </summary>
public enum CleanSource
{
    /// <summary>Local filesystem path. No gate.</summary>
    Local,

    /// <summary>iManage Work cloud (`cloudimanage.com`).</summary>
    Imanage,

    /// <summary>NetDocs Documents Services UI.</summary>
    NetDocs,

    /// <summary>Quaritra hosts.</summary>
    Quaritra
}
