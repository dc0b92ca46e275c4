/*
 * Declares the operations dialog code performs on native window handles: icons, title text, root
 * and owner, z-order, DPI and client-area size.
 */
using System.Drawing;

namespace Lornetec.Dms.Avalonia.Dialogs;

internal interface IDialogWindowApi
{
    nint GetIcon(nint window, bool small);

    nint GetClassIcon(nint window, bool small);

    void SetIcon(nint window, bool small, nint icon);

    void SetText(nint window, string text);

    nint GetRoot(nint window);

    void SetOwner(nint window, nint owner);

    bool IsTopmost(nint window);

    void BringToTop(nint window, bool topmost);

    uint GetDpi(nint window);

    /// <summary>
    /// Client size uses System.Drawing's integer Size.
    /// </summary>
    Size GetClientSize(nint window);

    void ResizeClient(nint window, Size client);
}
