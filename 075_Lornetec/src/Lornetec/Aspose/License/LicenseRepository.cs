using Lornetec.Utilities.NetStandard.Extensions;

// ReSharper disable once CheckNamespace
namespace Lornetec.Aspose.License;

/// <summary>
/// Integration of licensing tools.
/// </summary>
/// <remarks>
/// This is based off https://docs.aspose.com/words/net/licensing-and-copyright-for-the-c-in-aspose-words-plugin/
/// </remarks>
public sealed class LicenseRepository : IDisposable
{
    // The values of these constants determine the file and namespace
    // of the embedded resource that contains the license content.
    //      <manifest-directory-name>.<file-name>.<file-extension>
    internal const string WordsLicenseResourceName = "Lornetec.Aspose.License.Resources.Aspose.Words.NET.bin";
    /// <summary>
    /// Renaming a resource file or its folder changes these names, and loading then throws "Could
    /// not locate Aspose license".
    /// </summary>
    internal const string CellsLicenseResourceName = "Lornetec.Aspose.License.Resources.Aspose.Cells.NET.bin";
    internal const string SlidesLicenseResourceName = "Lornetec.Aspose.License.Resources.Aspose.Slides.NET.bin";

    /// <summary>
    /// Each stream is created on first request and owned by this repository. Callers receive the
    /// same instance every time and must not dispose it.
    /// </summary>
    private MemoryStream? _wordsStream;
    private MemoryStream? _cellsStream;
    private MemoryStream? _slidesStream;
    
    /// <summary>
    /// This method applies the stored license to Aspose Cells.
    /// </summary>
    /// <returns>
    /// Buffer containing the Cells license value.
    /// </returns>
    public MemoryStream GetCellsLicense()
    {
        // A cached stream is returned as it is, so its position reflects any earlier read and may
        // need rewinding before reuse.
        if (_cellsStream != null)
        {
            return _cellsStream;
        }
        
        // Read the license file into our buffer.
        var bytes = LoadResource(CellsLicenseResourceName);
        
        _cellsStream = new MemoryStream(bytes);
        return _cellsStream;
    }

    /// <summary>
    /// This method applies the stored license to Aspose Words.
    /// </summary>
    /// <returns>
    /// Buffer containing the Words license value.
    /// </returns>
    public MemoryStream GetWordsLicense()
    {
        if (_wordsStream != null)
        {
            return _wordsStream;
        }
        
        // Read the license file into our buffer.
        var bytes = LoadResource(WordsLicenseResourceName);

        _wordsStream = new MemoryStream(bytes);
        return _wordsStream;
    }
    
    /// <summary>
    /// This method applies the stored license to Aspose Slides.
    /// </summary>
    /// <returns>
    /// Buffer containing the Slides license value.
    /// </returns>
    public MemoryStream GetSlidesLicense()
    {
        if (_slidesStream != null)
        {
            return _slidesStream;
        }
        
        // Read the license file into our buffer.
        var bytes = LoadResource(SlidesLicenseResourceName);

        _slidesStream = new MemoryStream(bytes);
        return _slidesStream;
    }

    /// <summary>
    /// Throws AsposeLicenseException when the resource is absent or too short to unscramble, and
    /// never returns null.
    /// </summary>
    private static byte[] LoadResource(string resourceName)
    {
        using var resourceStream =
            typeof(LicenseRepository).Assembly.GetManifestResourceStream(resourceName);
        if (resourceStream == null)
        {
            throw new AsposeLicenseException("Could not locate Aspose license");
        }
        
        var obfuscatedBytes = resourceStream.ReadFully();
        var bytes = AsposeObfuscation.DeobfuscateLicence(obfuscatedBytes);
        if (bytes == null)
        {
            throw new AsposeLicenseException("Failed to read Aspose license");
        }

        return bytes;
    }

    /// <summary>
    /// Disposes only the streams that were actually requested.
    /// </summary>
    public void Dispose()
    {
        _wordsStream?.Dispose();
        _cellsStream?.Dispose();
        _slidesStream?.Dispose();
    }
}
