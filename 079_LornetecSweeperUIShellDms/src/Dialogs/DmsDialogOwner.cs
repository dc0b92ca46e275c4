namespace Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

/// <summary>
/// The native parent-window identity a first-party DMS modal is owned by: its <c>HWND</c> plus the window
/// and class icons, read off the Avalonia host window.
/// </summary>
/// <param name="Handle">The parent <c>HWND</c>; <c>IntPtr.Zero</c> when it could not be read.</param>
/// <param name="Caption">The parent's caption, for diagnostics.</param>
/// <param name="SmallIcon">Small window icon, or <c>0</c> when unavailable.</param>
/// <param name="BigIcon">Large window icon, or <c>0</c> when unavailable.</param>
internal sealed record DmsDialogOwner(nint Handle, string? Caption, nint SmallIcon, nint BigIcon)
{
    /// <summary>No owner could be read.</summary>
    public static readonly DmsDialogOwner None = new(nint.Zero, null, nint.Zero, nint.Zero);

    /// <summary>
    /// Reads the owner off <paramref name="handle"/>; without a handle only the caption is kept.
    /// </summary>
    public static DmsDialogOwner Read(IDialogWindowApi api, nint handle, string? caption)
    {
        if (handle == nint.Zero)
        {
            // The handle and icons stay zero. Only the caption is carried over for diagnostics.
            return None with { Caption = caption };
        }

        // Window icon, falling back to the class icon.
        nint Icon(bool kind) =>
            api.GetIcon(handle, kind) is var icon && icon != nint.Zero ? icon : api.GetClassIcon(handle, kind);

        // The first lookup fills SmallIcon and the second BigIcon. Either can still be zero if
        // both the window and its class have no icon.
        return new(handle, caption, Icon(true), Icon(false));
    }
}
