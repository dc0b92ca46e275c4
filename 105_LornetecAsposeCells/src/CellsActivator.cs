using Aspose.Cells;
using Lornetec.ThirdParty.License;

namespace Lornetec.Aspose.Cells;

public class CellsActivator
{
    private readonly Lazy<bool> _licensed;

    public CellsActivator(LicenseRepository licenseRepository)
    {
        // If SetLicense throws, Lazy caches the exception and every later Activate call rethrows
        // it.
        _licensed = new Lazy<bool>(() =>
        {
            using var memoryStream = licenseRepository.GetCellsLicense();

            var license = new License();
            license.SetLicense(memoryStream);

            return true;
        });
    }

    public void Activate()
    {
        // Lazy<bool> makes this thread-safe, runs once on first call and blocks all other calls until then
        _ = _licensed.Value;
    }
}
