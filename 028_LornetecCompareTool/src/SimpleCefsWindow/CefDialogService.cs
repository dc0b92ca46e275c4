using Lornetec.CompareTool.CustomControls;

namespace Lornetec.CompareTool.SimpleCefsWindow;

/// <summary>
/// Implementation of <see cref="ICefDialogService"/>
/// </summary>
public class CefDialogService : ICefDialogService
{
    private readonly IWindowConfigurationProvider _windowConfigurationProvider;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="windowConfigurationProvider"></param>
    public CefDialogService(IWindowConfigurationProvider windowConfigurationProvider)
    {
        _windowConfigurationProvider = windowConfigurationProvider;
    }

    /// <summary>
    /// Launches the UI to view html
    /// </summary>
    /// <param name="html"></param>
    public bool LaunchHtml(string html)
    {
        // Each call builds a fresh view model and window, so acceptance state never carries over
        // between dialogs.
        var vm = new SimpleCefViewModel(_windowConfigurationProvider);
            
        // The true flag makes the window treat the string as markup rather than an address.
        var window = new SimpleCefWindow(html, true)
        {
            DataContext = vm
        };
            
        vm.CloseWindowEventHandler += window.CloseWindow;
        // ShowDialog blocks until the window closes, so IsAccepted is read only after the user
        // chose.
        window.ShowDialog();
        return vm.IsAccepted;
    }

    /// <summary>
    /// Launches the UI to view a webpage
    /// </summary>
    /// <param name="url"></param>
    public bool LaunchUrl(string url)
    {
        var vm = new SimpleCefViewModel(_windowConfigurationProvider);
            
        var window = new SimpleCefWindow(url)
        {
            DataContext = vm
        };

        // Without this subscription, Accept and Cancel would find no handler and the window could
        // not close from the view model.
        vm.CloseWindowEventHandler += window.CloseWindow;
        window.ShowDialog();
        return vm.IsAccepted;
    }
}
