using Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Licensing.Activation.Server;
using Lornetec.Licensing.Store;
using Lornetec.Licensing.Validation;

namespace Lornetec.Bind.UI.Shell.Licensing;

/// <summary>
/// The collaborators <see cref="BindLicenceService"/> is built on.
/// </summary>
/// <remarks>
/// Each optional collaborator that is absent is left to the licensing library's own registration.
/// </remarks>
/// <param name="Settings">Where the product key and when it was last checked are kept.</param>
/// <param name="LicenceFolder">The directory the licence file is kept in.</param>
public sealed record BindLicenceDependencies(ILicenseActivationSettings Settings, string LicenceFolder)
{
    /// <summary>The client the licensing servers are asked with.</summary>
    public IHttpClientProvider? Http { get; init; }

    /// <summary>The identification the servers match the licence to.</summary>
    /// <remarks>Absent, the desktop fingerprint provider is used.</remarks>
    public ISystemFingerprintProvider? Fingerprint { get; init; }

    /// <summary>What checks the signatures of licences and responses.</summary>
    public IEncryptionWrapper? Signatures { get; init; }

    /// <summary>Where the licence is read from and written to.</summary>
    public ILicenseStore? LicenceFile { get; init; }

    /// <summary>What a network administrator may put into the registry.</summary>
    /// <remarks>Absent, the current platform's policy reader is used.</remarks>
    public IProductKeyPolicyReader? PolicyKeys { get; init; }

    /// <summary>The clock the service measures renewal with.</summary>
    /// <remarks>Absent, the system clock.</remarks>
    public TimeProvider? Clock { get; init; }
}
