/*
 * Tracks the native owner of the host window, refreshed on each Opened event and read from other
 * threads.
 */
using Avalonia.Controls;
using Avalonia.Platform;

namespace Lornetec.Dms.Avalonia.Dialogs;

internal sealed partial class DmsDialogBrowserSetup
{
    private sealed class DmsDialogOwners
    {
        private DmsDialogOwner _current = DmsDialogOwner.None;

        public DmsDialogOwners(Window host, IDialogWindowApi windows)
        {
            // Until the first Opened event Current() returns None. A missing platform handle
            // yields an owner with zero handle but keeps the title.
            host.Opened += (_, _) =>
            {
                IPlatformHandle platformHandle = host.TryGetPlatformHandle();
                Volatile.Write(
                    ref _current,
                    DmsDialogOwner.Read(windows, platformHandle?.Handle ?? IntPtr.Zero, host.Title));
            };
        }

        public DmsDialogOwner Current() => Volatile.Read(ref _current);
    }
}
