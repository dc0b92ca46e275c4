/*
 * Holds a host window's handle, caption and icons, read fresh whenever the dialog opens.
 */
namespace Lornetec.Dms.Avalonia.Dialogs;

/// <summary>
/// Native owner facts refreshed each time the DMS dialog is opened.
/// </summary>
internal sealed record DmsDialogOwner(
    IntPtr Handle,
    string Caption,
    IntPtr SmallIcon,
    IntPtr BigIcon)
{
    public static readonly DmsDialogOwner None = new(IntPtr.Zero, null, IntPtr.Zero, IntPtr.Zero);

    /// <summary>
    /// A zero handle skips the icon lookups and returns None carrying only the caption. Otherwise
    /// both icon sizes are read for the handle.
    /// </summary>
    public static DmsDialogOwner Read(IDialogWindowApi api, IntPtr handle, string caption)
        => handle == IntPtr.Zero
            ? None with { Caption = caption }
            : new DmsDialogOwner(
                handle,
                caption,
                Icon(api, handle, small: true),
                Icon(api, handle, small: false));

    /// <summary>
    /// When the window has no icon of that size, the window class icon is used instead. That may
    /// also be zero.
    /// </summary>
    private static IntPtr Icon(IDialogWindowApi api, IntPtr handle, bool small)
    {
        IntPtr icon = api.GetIcon(handle, small);
        return icon == IntPtr.Zero ? api.GetClassIcon(handle, small) : icon;
    }
}
