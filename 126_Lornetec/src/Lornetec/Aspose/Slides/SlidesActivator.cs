/*
 * Registers the Aspose.Slides license once per activator, on the first Activate call, from an
 * in-memory stream that is disposed when the method returns.
 */
using Aspose.Slides;
using Lornetec.ThirdParty.License;
using System;
using System.IO;

// ReSharper disable once CheckNamespace

namespace Lornetec.Aspose.Slides;

public class SlidesActivator
{
    private readonly Lazy<bool> _lazyLicenseEnabling;

    public SlidesActivator(LicenseRepository licenseRepository)
    {
        // Under Lazy's default thread safety, concurrent first calls register only once, and a
        // failure is cached for later calls.
        _lazyLicenseEnabling = new Lazy<bool>(() => ActivateLocked(licenseRepository));
    }

    public void Activate()
    {
        _ = _lazyLicenseEnabling.Value;
    }

    private static bool ActivateLocked(LicenseRepository licenseRepository)
    {
        using MemoryStream license = licenseRepository.GetSlidesLicense();
        var licenseInstance = new License();

        licenseInstance.SetLicense(license);
        return true;
    }
}
