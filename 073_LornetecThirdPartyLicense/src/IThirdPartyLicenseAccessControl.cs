/*
 * Declares one yes/no permission check per third-party product whose licence callers may request.
 */
namespace Lornetec.ThirdParty.License;

public interface IThirdPartyLicenseAccessControl
{
    bool CanUseAsposeCellsLicense();

    bool CanUseAsposeSlidesLicense();

    bool CanUseAsposeWordsLicense();

    bool CanUseApryseLicense();

    bool CanUseTungstenLicense();
}
