/*
 * Tests the licence gate and the progress callback around the PowerPoint converter. A fake access
 * control answers only the Slides licence from its flag and returns false for every other licence.
 */
using Lornetec.Aspose.Slides;
using Lornetec.ThirdParty.License;
using Xunit;

namespace Lornetec.Formats.Tests;

public sealed class AsposeSlidesTests
{
    private sealed class AccessControl(bool slides) : IThirdPartyLicenseAccessControl
    {
        public bool CanUseAsposeCellsLicense() => false;
        public bool CanUseAsposeSlidesLicense() => slides;
        public bool CanUseAsposeWordsLicense() => false;
        public bool CanUseApryseLicense() => false;
        public bool CanUseTungstenLicense() => false;
    }

    private static AsposePptxConverter Converter(bool allowed) =>
        new(new SlidesActivator(new LicenseRepository(new AccessControl(allowed))));

    [Fact]
    public void ExtractSlides_RefusesWhenSlidesLicenceIsDenied()
    {
        // The licence is checked before the source file is even opened.
        Assert.Throws<LicenseAccessDeniedException>(() =>
            Converter(false).ExtractSlidesToPptx("missing.pptx", [0], "out.pptx"));
    }

    [Fact]
    public void ConvertToPdf_RefusesWhenNoLicenceIsEmbedded()
    {
        // The Slides licence is allowed here, yet a file that does not exist still fails with a
        // licence error, so the embedded licence is checked before the file is read.
        Assert.Throws<LicenseException>(() => Converter(true).ConvertFileToPdf("missing.pptx", "out.pdf"));
    }

    [Fact]
    public void Activation_FailureIsCachedForLaterCalls()
    {
        var activator = new SlidesActivator(new LicenseRepository(new AccessControl(false)));

        var first = Assert.Throws<LicenseAccessDeniedException>(activator.Activate);
        var second = Assert.Throws<LicenseAccessDeniedException>(activator.Activate);
        // The second call returns the very same exception object, so the failed activation is
        // stored and rethrown rather than tried again.
        Assert.Same(first, second);
    }

    [Fact]
    public void CancelOnProgress_ThrowsOnceCancelledAndForwardsProgressBefore()
    {
        using var source = new CancellationTokenSource();
        var seen = new List<double>();
        var callback = new CancelOnProgress(seen.Add, source.Token);

        callback.Reporting(10);
        source.Cancel();

        Assert.Throws<OperationCanceledException>(() => callback.Reporting(20));
        // The value 20 never reaches the list, so the cancellation check runs before progress is
        // forwarded.
        Assert.Equal([10d], seen);
    }
}
