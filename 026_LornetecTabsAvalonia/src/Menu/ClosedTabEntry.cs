using System;

namespace Lornetec.Tabs.Avalonia.Menu;

/// <summary>
/// One recently closed tab: the presented item, its position in the strip and the time it closed,
/// as recorded by <see cref="IRecentlyClosedTabs.Record"/>.
/// </summary>
public sealed record ClosedTabEntry(object Item, int Index, DateTimeOffset ClosedAt);
