using System.Collections.Generic;
using Lornetec.PDF.Qpdf;

namespace Lornetec.Sweeper.Engine;

/// <summary>Generates the bundle's index pages.</summary>
internal interface IBundleIndexGenerator
{
    /// <summary>Prepends the index pages at the front of <paramref name="output"/>; returns the page count added.</summary>
    int PrependIndex(QPdfDoc output, IReadOnlyList<BundleIndexEntry> entries);
}
