using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace Lornetec.Dms.Imanage.CefAuth
{
    /// <summary>
    /// Owns iManage's own WPF dialogs (sign-in confirm and waiting) onto the host application's
    /// main window, when the host provides one.
    /// </summary>
    public static class ImanageDialogOwner
    {
        /// <summary>
        /// Resolves the HWND the iManage sign-in dialogs should own (the host application's main
        /// window), if one exists. Returns <see cref="IntPtr.Zero"/> (or leaves it unset) to keep
        /// dialogs unowned.
        /// </summary>
        public static Func<IntPtr>? OwnerHwndProvider { get; set; }

        /// <summary>
        /// Sets the dialog's owner before show. Prefers the existing WPF <see cref="Window"/> for
        /// that HWND; otherwise sets the bare Win32 owner handle and centres the dialog on screen.
        /// With no provider/HWND, the dialog falls back to screen centering.
        /// </summary>
        public static void Own(Window dialog)
        {
            ArgumentNullException.ThrowIfNull(dialog);

            // A provider that is unset or returns zero both leave the dialog unowned and centred
            // on screen.
            var ownerHwnd = OwnerHwndProvider?.Invoke() ?? IntPtr.Zero;
            if (ownerHwnd != IntPtr.Zero
                && FromHwnd(ownerHwnd, dialog) is { } existingWindow)
            {
                dialog.Owner = existingWindow;
                return;
            }

            if (ownerHwnd != IntPtr.Zero)
            {
                // The HWND belongs to no WPF window here, so only the Win32 owner link is set;
                // CenterOwner cannot be used for a bare handle.
                new WindowInteropHelper(dialog).Owner = ownerHwnd;
            }

            // Reached whenever no WPF owner was found, overriding the CenterOwner set by the
            // dialog constructors.
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private static Window? FromHwnd(IntPtr ownerHwnd, Window dialog) =>
            System.Windows.Application.Current
                ?.Windows.OfType<Window>()
                .FirstOrDefault(window =>
                    !ReferenceEquals(window, dialog)
                    && new WindowInteropHelper(window).Handle == ownerHwnd);
    }
}
