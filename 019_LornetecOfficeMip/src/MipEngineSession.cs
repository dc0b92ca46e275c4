using Microsoft.InformationProtection;
using Microsoft.InformationProtection.File;

namespace Lornetec.Office.Mip;

/// <summary>
/// One cached account + engine pair.
/// </summary>
internal sealed class MipEngineSession
{
    /// <summary>
    /// Stores all five values exactly as given, without checking them. The identity and account
    /// strings serve as the keys this pair is cached under.
    /// </summary>
    public MipEngineSession(
        string identity,
        string account,
        IFileEngine engine,
        IFileProfile profile,
        MipContext context)
    {
        Identity = identity;
        Account = account;
        Engine = engine;
        Profile = profile;
        // The context and profile are kept alongside the engine because the engine was created
        // under them.
        Context = context;
    }

    /// <summary>The Entra identity the engine is bound to.</summary>
    public string Identity { get; }

    /// <summary>The tenant-qualified account id; the engine's key.</summary>
    public string Account { get; }

    /// <summary>The MIP file engine for the account.</summary>
    public IFileEngine Engine { get; }

    /// <summary>The MIP file profile the engine was created under.</summary>
    public IFileProfile Profile { get; }

    /// <summary>The MIP context the profile was created under.</summary>
    public MipContext Context { get; }
}
