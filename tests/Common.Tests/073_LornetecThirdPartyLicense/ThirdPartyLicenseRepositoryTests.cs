/*
 * Tests LicenseRepository's two refusal paths and the helpers around them. The repository consults
 * an access-control object before its getters, and the test Policy answers every check with one
 * flag, so a single instance either allows or denies every library. IsLicenseDenial searches an
 * exception's inner chain, and the XOR helper adds a 32-byte prefix to a payload and removes it
 * again.
 */
using System;
using System.Text;
using Lornetec.ThirdParty.License;
using Xunit;

namespace Lornetec.Common.Tests;

public class ThirdPartyLicenseRepositoryTests
{
    private sealed class Policy : IThirdPartyLicenseAccessControl
    {
        public bool Allowed { get; init; }

        public bool CanUseAsposeCellsLicense() => Allowed;

        public bool CanUseAsposeSlidesLicense() => Allowed;

        public bool CanUseAsposeWordsLicense() => Allowed;

        public bool CanUseApryseLicense() => Allowed;

        public bool CanUseTungstenLicense() => Allowed;
    }

    [Fact]
    public void DeniedLibrariesAreRefusedBeforeAnyResourceIsRead()
    {
        // With every library denied, each getter throws LicenseAccessDeniedException, whose
        // message names the library.
        var repository = new LicenseRepository(new Policy { Allowed = false });

        Assert.Equal("Aspose.Words is not available.",
            Assert.Throws<LicenseAccessDeniedException>(() => repository.GetWordsLicense()).Message);
        Assert.Throws<LicenseAccessDeniedException>(() => repository.GetCellsLicense());
        Assert.Throws<LicenseAccessDeniedException>(() => repository.GetSlidesLicense());
        Assert.Throws<LicenseAccessDeniedException>(() => repository.GetApryseLicense());
        Assert.Throws<LicenseAccessDeniedException>(() => repository.GetTungstenOemCode());
    }

    [Fact]
    public void AnAllowedLibraryWithoutItsEmbeddedLicenceIsRefusedAsMissing()
    {
        // The licence resources are not part of this build, so an allowed caller gets the
        // repository's own "could not locate" refusal rather than a key.
        var repository = new LicenseRepository(new Policy { Allowed = true });

        // An allowed call gets a plain LicenseException whose message names the resource it looked
        // for, and that exception does not count as a denial.
        var words = Assert.Throws<LicenseException>(() => repository.GetWordsLicense());
        Assert.Contains("Could not locate license", words.Message);
        Assert.Contains("Aspose.Words.NET.bin", words.Message);
        Assert.Throws<LicenseException>(() => repository.GetApryseLicense());
        Assert.False(words.IsLicenseDenial());
    }

    [Fact]
    public void IsLicenseDenial_FindsADenialAnywhereInTheInnerChain()
    {
        // The denial sits two levels down, inside an AggregateException, and is still found.
        var wrapped = new InvalidOperationException("outer",
            new AggregateException(new LicenseAccessDeniedException("Apryse is not available.")));

        Assert.True(wrapped.IsLicenseDenial());
        Assert.False(new InvalidOperationException("outer", new Exception("inner")).IsLicenseDenial());
    }

    [Fact]
    public void Obfuscation_RoundTripsAndRejectsPayloadsNoLongerThanTheChecksum()
    {
        // 70 characters plus the 10 of "<License/>" make an 80-byte payload.
        var plain = Encoding.UTF8.GetBytes(new string('x', 70) + "<License/>");

        var scrambled = XorObfuscation.ObfuscateLicence(plain);

        // The output is a 32-byte prefix followed by a changed body: here 80 + 32 = 112 bytes.
        Assert.Equal(plain.Length + 32, scrambled.Length);
        Assert.NotEqual(plain, scrambled[32..]);
        Assert.Equal(plain, XorObfuscation.DeobfuscateLicence(scrambled));
        // Input of exactly 32 bytes has a prefix but no body, so decoding returns null.
        Assert.Null(XorObfuscation.DeobfuscateLicence(new byte[32]));
    }
}
