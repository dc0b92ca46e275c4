using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A frame-vertical-anchor pair for floats: the page content top and the page-document top, both in
/// the columns' page-coordinate space.
/// </summary>
internal readonly record struct FrameVerticalAnchor(double PageTopY, double MarginTopY);

/// <summary>
/// The page geometry a floating object anchors on when it wraps no content: its running
/// story's page and the kind of that story.
/// </summary>
internal readonly record struct StoryFloatFrame(PageSetup Page, FloatStoryKind Kind);
