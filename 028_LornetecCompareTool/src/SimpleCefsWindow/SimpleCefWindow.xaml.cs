using System;
using CefSharp;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonDisplay;

namespace Lornetec.CompareTool.SimpleCefsWindow;

/// <summary>
/// Interaction logic for SimpleCefWindow.xaml
/// </summary>
public partial class SimpleCefWindow
{
    private BrowserForm? _browserForm;
    private readonly string _param;
    private readonly bool _isHtml;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="param"></param>
    /// <param name="isHtml"></param>
    public SimpleCefWindow(string param, bool isHtml = false)
    {
        InitializeComponent();
        _param = param;
        _isHtml = isHtml;
        StartBrowserRenderer();

        // Ensures the browser form is disposed even when the user closes the window directly.
        Closed += CloseWindow;
    }

    /// <summary>
    /// Initializes the browser renderer
    /// </summary>
    private void StartBrowserRenderer()
    {
        _browserForm = new BrowserForm
        {
            KeyPreview = true,
            TopLevel = false,
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None
        };

        // The form must be hosted non-top-level and borderless to sit inside the WPF window.
        winFormsHost.Child = _browserForm;
        // Loading waits for browser initialisation; calling Load earlier would have no browser to
        // act on.
        _browserForm.Browser.IsBrowserInitializedChanged += LoadUrl;
        _browserForm.Browser.LifeSpanHandler = new CustomLifeSpanHandler();
    }

    private void LoadUrl(object? sender, EventArgs a)
    {
        // Guards against a raise with no event arguments, in which case nothing is loaded.
        if (a is null)
        {
            return;    
        }
        
#if DEBUG
        _browserForm!.Browser.ShowDevTools();
#endif
            
        if (!_isHtml)
        {
            // load the passed in url
            _browserForm.Browser.Load(_param);
        }
        else
        {
            // HTML is given a base address so relative links and origin-based rules resolve
            // against it.
            _browserForm.Browser.LoadHtml(_param, "https://lornetec.com");
        }
    }
        
    /// <summary>
    /// Cleans up
    /// </summary>
    public void CloseWindow(object? sender, EventArgs e)
    {
        // Unhooks first so a late initialisation event cannot load into a disposed browser.
        _browserForm!.Browser.IsBrowserInitializedChanged -= LoadUrl;
        _browserForm!.Dispose();
        Close();
    }
}
