using Lornetec.ThirdParty.License;

namespace Lornetec.Sweeper.Engine.Cleaners;

/// <summary>
/// Which bundled third-party licences the Sweeper engine may use: it opens documents with the Aspose
/// libraries only; Apryse and Tungsten are not part of the Sweeper.
/// </summary>
internal sealed class SweeperThirdPartyLicenseAccessControl : IThirdPartyLicenseAccessControl
{
    public bool CanUseAsposeCellsLicense() => true;

    public bool CanUseAsposeSlidesLicense() => true;

    public bool CanUseAsposeWordsLicense() => true;

    public bool CanUseApryseLicense() => false;

    public bool CanUseTungstenLicense() => false;
}
