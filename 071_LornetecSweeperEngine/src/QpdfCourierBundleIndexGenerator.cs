/*
 * The default index generator: it forwards to BundleIndexRenderer.Prepend, whose result Bundle
 * treats as the count of prepended index pages.
 */
namespace Lornetec.Sweeper.Engine;

using System.Collections.Generic;
using Lornetec.PDF.Qpdf;
using Lornetec.Sweeper.Engine.Bundle;

internal sealed class QpdfCourierBundleIndexGenerator: IBundleIndexGenerator {
    public int PrependIndex(
        QPdfDoc output, IReadOnlyList<BundleIndexEntry> entries)
        => BundleIndexRenderer.Prepend(output, entries);
}
