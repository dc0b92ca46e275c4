/*
 * Opens the native system menu of a WPF window at a given screen point and carries out whichever
 * item the user picks. It reads the chosen command id back from the menu call and posts it to the
 * same window as a message.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Lornetec.CompareTool.CustomControls;

public static class SystemMenuManager
{
    public static void ShowMenu(Window targetWindow, Point menuLocation)
    {
        ArgumentNullException.ThrowIfNull(targetWindow, nameof(targetWindow));

        int xPosition;
        int yPosition;
        // Convert.ToInt32 rounds halves to even, so 10.5 becomes 10 and 11.5 becomes 12. A value
        // outside the int range or NaN throws, and both coordinates then fall back to 0.
        try
        {
            xPosition = Convert.ToInt32(menuLocation.X);
            yPosition = Convert.ToInt32(menuLocation.Y);
        }
        catch (OverflowException)
        {
            xPosition = 0;
            yPosition = 0;
        }

        const uint TPM_RETURNCMD = 0x0100;
        const uint TPM_LEFTBUTTON = 0x0000;
        const uint action = 0x0112;

        var hwndSource = new WindowInteropHelper(targetWindow).Handle;

        // With TPM_RETURNCMD the call returns the picked item's id instead of notifying the
        // window, and it returns 0 when the menu is dismissed.
        var result = NativeMethods.TrackPopupMenuEx(
            NativeMethods.GetSystemMenu(hwndSource, false),
            TPM_LEFTBUTTON | TPM_RETURNCMD,
            xPosition,
            yPosition,
            hwndSource,
            IntPtr.Zero);
        if (result == 0)
        {
            return;
        }

        NativeMethods.PostMessage(hwndSource, action, new IntPtr(result), IntPtr.Zero);
    }
}
