/*
 * Reports whether an exception, or any exception reached by following InnerException links, is a
 * LicenseAccessDeniedException, so denials stay recognisable after wrapping.
 */
namespace Lornetec.ThirdParty.License;

public static class LicenseDenialExtensions
{
    public static bool IsLicenseDenial(this Exception exception)
    {
        for (Exception? current = exception; current is not null; current = current.InnerException)
        {
            if (current is LicenseAccessDeniedException)
            {
                return true;
            }
        }

        return false;
    }
}
