using System;
using Avalonia.Media;

namespace Lornetec.Tabs.Avalonia.Menu;

/// <summary>
/// How a tab appears in the dropdown menu: its title, an optional kind line, when it was opened
/// (for the time column), and its icon as an image, or else a glyph drawn in the icon brush.
/// </summary>
public sealed record TabMenuItemInfo(
    string Title,
    string? Kind = null,
    DateTimeOffset? OpenedAt = null,
    IImage? IconImage = null,
    IBrush? IconBrush = null,
    string? IconGlyph = null);
