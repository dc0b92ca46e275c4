using Avalonia.Media;

namespace Lornetec.Tabs.Avalonia.Menu;

/// <summary>
/// The hover card for a menu row: a thumbnail of the tab's content, when one could be captured,
/// and a line of detail text.
/// </summary>
public sealed record TabMenuPreview(IImage? Thumbnail, string? Detail);
