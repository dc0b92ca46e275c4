/*
 * Window base class that sets the application icon from a pack resource while each window is
 * constructed.
 */
#nullable enable

using System;
using System.Windows;
using System.Windows.Media.Imaging;
using log4net;

namespace Lornetec.CompareTool.CompareSelector;

public class LornetecWindowBase : Window
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(LornetecWindowBase));

    private static readonly Uri IconUri = new("pack://application:,,,/Resources/lornetec-mark.ico", UriKind.Absolute);

    /// <summary>
    /// IDK, some windows need manual help to load their icon.
    /// </summary>
    public LornetecWindowBase()
    {
        Dispatcher.Invoke(SetIcon);
    }

    private void SetIcon()
    {
        // A failed icon load is logged and swallowed, so the window is still built, just without
        // its icon.
        try
        {
            Icon = BitmapFrame.Create(IconUri);
        }
        catch (Exception e)
        {
            Log.Error("Error while trying to load icon.", e);
        }
    }
}
