/*
 * A wizard window that hooks its native message processing and sets ClosedByUser when a close
 * system command arrives. This lets callers tell a close by the user apart from one made in code.
 */
using System.Windows.Interop;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.Activation;

/// <summary>
/// Interaction logic for OnboardingWizardWindow.xaml
/// </summary>
public partial class OnboardingWizardWindow : LornetecWindowBase
{
    //https://stackoverflow.com/questions/3659128/detect-how-a-window-wpf-is-closed-by-user-or-shutdown
    public bool ClosedByUser { get; private set; }
    
    public OnboardingWizardWindow()
    {
        InitializeComponent();
    }
    
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        
        var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
        source?.AddHook(WndProc);
    }

    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        const int SC_CLOSE = 0xF060; // Windows API value SC_CLOSE, sent when the user closes the window

        if (msg == 0x112 /*WM_SYSCOMMAND*/)
        {
            // The system uses the low four bits of a system command's wParam, so they are masked
            // off before comparing with SC_CLOSE.
            if ((wParam.ToInt64() & 0xFFF0) == SC_CLOSE)
            {
                ClosedByUser = true;
            }
        }

        // Leaves handled false, so the message still gets normal processing and the window closes
        // as usual.
        return IntPtr.Zero;
    }
}
