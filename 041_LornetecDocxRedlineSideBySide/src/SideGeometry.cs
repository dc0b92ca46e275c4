namespace Lornetec.Docx.RedlineSideBySide;

using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Collections;

/// <summary>
/// Per-side geometry facts taken from the two rendered pdfs (clean + shaded).
/// </summary>
/// <param name="Side">The side of the side-by-side view this geometry belongs to.</param>
/// <param name="CleanPdfPath">Path to the clean PDF render of this side.</param>
/// <param name="ShadedPdfPath">Path to the shaded PDF render of this side.</param>
/// <param name="SpanRegions">Regions per projected span on this side.</param>
/// <param name="ParagraphRegions">Regions per paragraph anchor id on this side.</param>
/// <param name="CleanPageCount">Number of pages in the clean PDF.</param>
/// <param name="ShadedPageCount">Number of pages in the shaded PDF.</param>
internal sealed record SideGeometry
{
    /// <summary>
    /// Fields are readonly and only set in the constructor or an init accessor, so an instance
    /// never changes after creation; with-expressions copy these fields and then apply init
    /// setters.
    /// </summary>
    private readonly Side _side;
    private readonly string _cleanPdfPath;
    private readonly string _shadedPdfPath;
    private readonly IReadOnlyDictionary<ProjectedSpan, ImmutableList<SimpleRegion>> _spanRegions;
    private readonly IReadOnlyDictionary<string, ImmutableList<SimpleRegion>> _paragraphRegions;
    private readonly int _cleanPageCount;
    private readonly int _shadedPageCount;
    /// <summary>
    /// These three maps are not constructor parameters; callers fill them through the init
    /// accessors, otherwise they stay empty.
    /// </summary>
    private readonly IReadOnlyDictionary<string, ImmutableList<SimpleRegion>> _commentRegions;
    private readonly IReadOnlyDictionary<string, ImmutableList<SimpleRegion>> _cellRegions;
    private readonly IReadOnlyDictionary<ProjectedSpan, ImmutableList<SimpleRegion>> _matchRegions;

    /// <summary>
    /// Initializes a new instance of the <see cref="SideGeometry"/> class.
    /// </summary>
    public SideGeometry(
        Side Side, string CleanPdfPath, string ShadedPdfPath,
        IReadOnlyDictionary<ProjectedSpan, ImmutableList<SimpleRegion>> SpanRegions,
        IReadOnlyDictionary<string, ImmutableList<SimpleRegion>> ParagraphRegions,
        int CleanPageCount, int ShadedPageCount)
    {
        _side = Side;
        _cleanPdfPath = CleanPdfPath;
        _shadedPdfPath = ShadedPdfPath;
        // The dictionaries passed in are stored by reference, not copied, so a caller that keeps a
        // mutable instance can still change what this record exposes.
        _spanRegions = SpanRegions;
        _paragraphRegions = ParagraphRegions;
        _cleanPageCount = CleanPageCount;
        _shadedPageCount = ShadedPageCount;
        // Starting from an empty map rather than null lets readers look up or enumerate comment
        // regions without a null check when none were supplied.
        _commentRegions = new Dictionary<string, ImmutableList<SimpleRegion>>();
        _cellRegions = new Dictionary<string, ImmutableList<SimpleRegion>>();
        // Match regions are keyed by ProjectedSpan like SpanRegions, so key equality depends on
        // how ProjectedSpan compares.
        _matchRegions = new Dictionary<ProjectedSpan, ImmutableList<SimpleRegion>>();
    }
    /// <summary>
    /// Gets the side of the current <see cref="SideGeometry"/> instance.
    /// </summary>
    public Side Side { get => _side; init => _side = value; }
    /// <summary>
    /// Gets the path to the clean PDF of the current <see cref="SideGeometry"/> instance.
    /// </summary>
    public string CleanPdfPath { get => _cleanPdfPath; init => _cleanPdfPath = value; }
    /// <summary>
    /// Gets the path to the shaded PDF of the current <see cref="SideGeometry"/> instance.
    /// </summary>
    public string ShadedPdfPath { get => _shadedPdfPath; init => _shadedPdfPath = value; }
    /// <summary>
    /// Gets the regions per projected span of the current <see cref="SideGeometry"/> instance.
    /// </summary>
    public IReadOnlyDictionary<ProjectedSpan, ImmutableList<SimpleRegion>> SpanRegions { get => _spanRegions; init => _spanRegions = value; }
    /// <summary>
    /// Gets the regions per paragraph anchor id of the current <see cref="SideGeometry"/> instance.
    /// </summary>
    public IReadOnlyDictionary<string, ImmutableList<SimpleRegion>> ParagraphRegions { get => _paragraphRegions; init => _paragraphRegions = value; }
    /// <summary>
    /// Gets the page count of the clean PDF of the current <see cref="SideGeometry"/> instance.
    /// </summary>
    public int CleanPageCount { get => _cleanPageCount; init => _cleanPageCount = value; }
    /// <summary>
    /// Gets the page count of the shaded PDF of the current <see cref="SideGeometry"/> instance.
    /// </summary>
    public int ShadedPageCount { get => _shadedPageCount; init => _shadedPageCount = value; }
    /// <summary>
    /// Gets the comment regions of the current <see cref="SideGeometry"/> instance.
    /// </summary>
    public IReadOnlyDictionary<string, ImmutableList<SimpleRegion>> CommentRegions { get => _commentRegions; init => _commentRegions = value; }
    /// <summary>
    /// Gets the table cell regions of the current <see cref="SideGeometry"/> instance.
    /// </summary>
    public IReadOnlyDictionary<string, ImmutableList<SimpleRegion>> CellRegions { get => _cellRegions; init => _cellRegions = value; }
    /// <summary>
    /// Gets the match regions per projected span of the current <see cref="SideGeometry"/> instance.
    /// </summary>
    public IReadOnlyDictionary<ProjectedSpan, ImmutableList<SimpleRegion>> MatchRegions { get => _matchRegions; init => _matchRegions = value; }

    /// <summary>
    /// Deconstruct mirrors the seven constructor parameters in the same order, so positional
    /// deconstruction leaves out CommentRegions, CellRegions and MatchRegions.
    /// </summary>
    public void Deconstruct(
        out Side Side, out string CleanPdfPath, out string ShadedPdfPath,
        out IReadOnlyDictionary<ProjectedSpan, ImmutableList<SimpleRegion>> SpanRegions,
        out IReadOnlyDictionary<string, ImmutableList<SimpleRegion>> ParagraphRegions,
        out int CleanPageCount, out int ShadedPageCount)
    {
        // Reading through the properties instead of the fields returns the same values, because
        // each getter only returns its backing field.
        Side = this.Side;
        CleanPdfPath = this.CleanPdfPath;
        ShadedPdfPath = this.ShadedPdfPath;
        SpanRegions = this.SpanRegions;
        ParagraphRegions = this.ParagraphRegions;
        // The clean and shaded page counts are kept separately and nothing here requires them to
        // match.
        CleanPageCount = this.CleanPageCount;
        ShadedPageCount = this.ShadedPageCount;
    }
}
