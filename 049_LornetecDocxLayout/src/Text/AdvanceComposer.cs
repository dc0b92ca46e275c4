using System.Numerics;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// The advance composition adapter. Places shaped glyphs along a pen:
/// tracking is added between clusters, each glyph advance is scaled by the
/// glyph scale, and whitespace glyphs receive the space expansion. The
/// composed width is the glyph advances plus tracking·clusterCount.
/// Allocation-free.
/// </summary>
internal struct AdvanceComposer
{
    /// <summary>
    /// This is a mutable struct, so a copy advances on its own. Callers must call Place on the same
    /// variable.
    /// </summary>
    private double _tracking;

    // w:w — horizontal-advance multiplier (1 = identity).
    private double _glyphScale;
    private double _spaceExpansion;
    private double _pen;
    private double _advanceSum;
    private int _clusterCount;
    private int _lastCluster;

    public AdvanceComposer(double startPen, double tracking, double spaceExpansion, double glyphScale = 1.0)
    {
        _tracking = tracking;
        _spaceExpansion = spaceExpansion;
        // The scale multiplies each glyph advance; the tracking term is not scaled.
        _glyphScale = glyphScale;
        _pen = startPen;
        _advanceSum = 0;
        _clusterCount = 0;
        // The int.MinValue sentinel makes the first glyph open a cluster, unless a cluster id is
        // int.MinValue itself.
        _lastCluster = int.MinValue;
    }

    public readonly double Pen => _pen;

    public readonly int ClusterCount => _clusterCount;

    public readonly double Width => ComposeWidth(_advanceSum, _tracking, _clusterCount);

    /// <summary>Place one shaped glyph; returns the pen it starts at.</summary>
    public double Place(int cluster, double advance, bool whitespace)
    {
        // Glyphs that share a cluster id get no tracking between them. An id that reappears after
        // a different one counts as a new cluster.
        if (cluster != _lastCluster)
        {
            // No tracking goes before the first cluster, so the pen gains tracking·(n−1) while
            // Width adds tracking·n.
            if (_clusterCount > 0)
            {
                _pen += _tracking;
            }

            _clusterCount++;
            _lastCluster = cluster;
        }

        var glyphAdvance = _glyphScale == 1.0 ? advance : advance * _glyphScale;
        var pen = _pen;
        _pen += glyphAdvance;
        _advanceSum += glyphAdvance;

        // Expansion moves the pen but stays out of _advanceSum, so Width omits it. Two clusters of
        // advance 5 with tracking 1 give pen +11 and Width 12.
        if (_spaceExpansion != 0 && whitespace)
        {
            _pen += _spaceExpansion;
        }

        return pen;
    }

    public static double ComposeWidth(double advanceSumPoints, double tracking, int clusterCount) =>
        advanceSumPoints + (tracking * clusterCount);
}
