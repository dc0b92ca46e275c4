using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.ThirdParty.License;

public sealed class LicenseRepository
{
    internal const string WordsLicenseResourceName = "Lornetec.ThirdParty.License.Resources.Aspose.Words.NET.bin";
    internal const string CellsLicenseResourceName = "Lornetec.ThirdParty.License.Resources.Aspose.Cells.NET.bin";
    internal const string SlidesLicenseResourceName = "Lornetec.ThirdParty.License.Resources.Aspose.Slides.NET.bin";

    private readonly IThirdPartyLicenseAccessControl _control;

    /// <summary>
    /// With Lazy's default thread-safe mode, concurrent first requests decode each resource only
    /// once. An exception thrown by the factory is cached and rethrown on later Value reads.
    /// </summary>
    private readonly Lazy<byte[]> _words;
    private readonly Lazy<byte[]> _cells;
    private readonly Lazy<byte[]> _slides;

    public LicenseRepository(IThirdPartyLicenseAccessControl control)
    {
        _words = new Lazy<byte[]>(() => ReadDeobfuscatedLicenseFile(WordsLicenseResourceName));
        _cells = new Lazy<byte[]>(() => ReadDeobfuscatedLicenseFile(CellsLicenseResourceName));
        _slides = new Lazy<byte[]>(() => ReadDeobfuscatedLicenseFile(SlidesLicenseResourceName));
        _control = control;
    }

    public MemoryStream GetCellsLicense()
    {
        if (!_control.CanUseAsposeCellsLicense())
        {
            throw new LicenseAccessDeniedException("Aspose.Cells is not available.");
        }

        // Each call wraps the same cached array in a new MemoryStream, so every caller gets its
        // own read position starting at zero.
        return new MemoryStream(_cells.Value);
    }

    public MemoryStream GetWordsLicense()
    {
        if (!_control.CanUseAsposeWordsLicense())
        {
            throw new LicenseAccessDeniedException("Aspose.Words is not available.");
        }

        return new MemoryStream(_words.Value);
    }

    public MemoryStream GetSlidesLicense()
    {
        if (!_control.CanUseAsposeSlidesLicense())
        {
            throw new LicenseAccessDeniedException("Aspose.Slides is not available.");
        }

        return new MemoryStream(_slides.Value);
    }

    public string GetApryseLicense()
    {
        if (!_control.CanUseApryseLicense())
        {
            throw new LicenseAccessDeniedException("Apryse is not available.");
        }

        byte[] licenceBytes = ReadDeobfuscatedLicenseFile("Lornetec.ThirdParty.License.Resources.Apryse.License.bin");

        // Encoding.Default is UTF-8 on .NET Core and later, so the decoded bytes are read as UTF-8
        // text.
        return System.Text.Encoding.Default.GetString(licenceBytes);
    }

    public string GetTungstenOemCode()
    {
        if (!_control.CanUseTungstenLicense())
        {
            throw new LicenseAccessDeniedException("Tungsten is not available.");
        }

        return "TUNGSTEN_OEM_CODE_PLACEHOLDER";
    }

    /// <summary>
    /// Reads the named manifest resource from this assembly and decodes it by XORing the first 32
    /// bytes, used cyclically as a key, over the remaining bytes. A missing resource, or one of 32
    /// bytes or fewer, raises LicenseException. The stream is disposed once decoding finishes.
    /// </summary>
    private static byte[] ReadDeobfuscatedLicenseFile(string resourceName)
    {
        using Stream resourceStream =
            typeof(LicenseRepository).Assembly.GetManifestResourceStream(resourceName)
            ?? throw new LicenseException($"Could not locate license: {resourceName}");
        return XorObfuscation.DeobfuscateLicence(resourceStream.ReadFully())
            ?? throw new LicenseException($"Failed to read license: {resourceName}");
    }
}
