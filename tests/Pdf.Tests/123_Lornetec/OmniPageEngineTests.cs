/*
 * Tests OmniPageEngine activation against a LicenseRepository over a policy that counts its
 * licence checks. A denied licence throws on every call and asks the policy each time; an allowed
 * licence fails when the engine starts, and that same exception is thrown again without asking the
 * policy. The last test shows the converter checks the licence before it opens its input path.
 */
using System;
using System.Threading;
using Lornetec.OmniPage;
using Lornetec.PDF.Tuner;
using Lornetec.ThirdParty.License;
using AssertionFailedException = Lornetec.Utilities.NetStandard.Diagnostics.AssertionFailedException;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Pdf.Tests
{
    /// <summary>
    /// OmniPage starts only with the Tungsten OEM code and its licence file; neither is available
    /// here, so activation is refused and OCR never runs.
    /// </summary>
    public class OmniPageEngineTests
    {
        /// <summary>
        /// Only CanUseTungstenLicense can be set and counts its calls; every other licence is
        /// always denied.
        /// </summary>
        private sealed class Policy : IThirdPartyLicenseAccessControl
        {
            public bool Tungsten { get; init; }
            public int TungstenChecks { get; private set; }
            public bool CanUseAsposeCellsLicense() => false;
            public bool CanUseAsposeSlidesLicense() => false;
            public bool CanUseAsposeWordsLicense() => false;
            public bool CanUseApryseLicense() => false;
            public bool CanUseTungstenLicense() { TungstenChecks++; return Tungsten; }
        }

        [Fact]
        public void ADeniedLicenceIsRefusedEachTimeAndNotRemembered()
        {
            var policy = new Policy { Tungsten = false };
            using var engine = new OmniPageEngine(new LicenseRepository(policy));

            Assert.Throws<LicenseAccessDeniedException>(() => engine.Activate());
            Assert.Throws<LicenseAccessDeniedException>(() => engine.Activate());
            // Two activations give two checks, so a denial is asked again each time.
            Assert.Equal(2, policy.TungstenChecks);
        }

        [Fact]
        public void AStartWithoutTheLicenceFileFailsAndTheFailureIsRemembered()
        {
            var policy = new Policy { Tungsten = true };
            using var engine = new OmniPageEngine(new LicenseRepository(policy));

            var first = Assert.Throws<AssertionFailedException>(() => engine.Activate());
            Assert.Contains("REC_OK", first.Message);
            var second = Assert.Throws<AssertionFailedException>(() => engine.Activate());
            // The second call throws the very same exception object, and the single policy check
            // shows the engine never retried the start.
            Assert.Same(first, second);
            Assert.Equal(1, policy.TungstenChecks);
        }

        [Fact]
        public void OcrIsRefusedBeforeAnyFileIsRead()
        {
            var repository = new LicenseRepository(new Policy { Tungsten = false });
            using var engine = new OmniPageEngine(repository);
            // The tuner factory builds each PdfTuner with an activator on the same repository, so
            // both share the denying policy.
            var converter = new OmniPagePdfToDocxConverter(
                engine, config => new PdfTuner(config, new TunerActivator(repository)), null);

            // missing.pdf does not exist, so getting the licence exception rather than a file
            // error shows the check comes first.
            Assert.Throws<LicenseAccessDeniedException>(() =>
                converter.ConvertFileToSearchablePdf((FilePath)"missing.pdf", (FilePath)"out.pdf", CancellationToken.None));
        }
    }
}
