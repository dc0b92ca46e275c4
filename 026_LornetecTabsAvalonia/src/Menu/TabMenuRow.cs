/*
 * Immutable row record pairing a menu item with its display info, section, closed-tab entry and
 * time text.
 */
using System.Runtime.CompilerServices;

namespace Lornetec.Tabs.Avalonia.Menu;

public sealed record TabMenuRow(
    object Item,
    TabMenuItemInfo Info,
    TabMenuSection Section,
    ClosedTabEntry? Entry,
    string TimeText);
