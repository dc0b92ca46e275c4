using System.Text;
using Lornetec.Aspose.License;
using Xunit;

namespace Lornetec.Common.Tests;

public class AsposeLicenseRepositoryTests
{
    [Fact]
    public void EachLicenceIsRefusedWhenItsResourceIsNotEmbedded()
    {
        // The licence resources are not part of this build; the repository refuses rather than
        // handing out an empty stream.
        using var repository = new LicenseRepository();

        Assert.Equal("Could not locate Aspose license",
            Assert.Throws<AsposeLicenseException>(() => repository.GetWordsLicense()).Message);
        Assert.Throws<AsposeLicenseException>(() => repository.GetCellsLicense());
        Assert.Throws<AsposeLicenseException>(() => repository.GetSlidesLicense());
    }

    [Fact]
    public void Obfuscation_RoundTripsWithTheChecksumAsARepeatingKey()
    {
        var plain = Encoding.UTF8.GetBytes("<License><Data>" + new string('a', 64) + "</Data></License>");

        var scrambled = AsposeObfuscation.ObfuscateLicence(plain);

        // Byte 40 of the body is XORed with key byte 8.
        Assert.Equal(plain[40] ^ scrambled[8], scrambled[32 + 40]);
        Assert.Equal(plain, AsposeObfuscation.DeobfuscateLicence(scrambled));
        Assert.Null(AsposeObfuscation.DeobfuscateLicence(new byte[31]));
    }
}
