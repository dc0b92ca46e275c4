namespace Lornetec.Tabs.Avalonia.Menu
{
    /// <summary>Supplies menu identity metadata for a presented tab item.</summary>
    public interface ITabMenuInfoProvider
    {
        /// <summary>Gets menu metadata for the specified item.</summary>
        /// <param name="item">Presented tab item to inspect.</param>
        /// <returns>Metadata describing how the item appears in dropdown menus.</returns>
        TabMenuItemInfo GetInfo(object item);

        /// <summary>
        /// Supplies a hover preview for the item, or null when the item's host has
        /// nothing to capture. Descriptive objects are never questioned.
        /// </summary>
        /// <param name="item">Presented tab item to inspect.</param>
        /// <returns>A preview object when capture is available; otherwise null.</returns>
        TabMenuPreview? GetPreview(object item);
    }
}
