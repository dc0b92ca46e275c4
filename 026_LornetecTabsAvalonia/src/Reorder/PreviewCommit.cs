namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Where the tab lands on release, resolved by the presenter for an arranged release and
/// held for the drop.
/// </summary>
/// <param name="Index">Slot in the presented strip.</param>
internal readonly record struct PreviewCommit(int Index);
