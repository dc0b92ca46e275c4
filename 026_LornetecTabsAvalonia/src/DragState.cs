/*
 * Defines five public drag states; None comes first, so default(DragState) is None.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Lornetec.Tabs.Avalonia.Controls;

namespace Lornetec.Tabs.Avalonia
{
    public enum DragState
    {
        None,
        ReorderDragging,
        TearingOff,
        LiveInsertPreview,
        WindowDragging
    }
}
