/*
 * Holds the terms-and-conditions view model and the window that shows the terms as HTML in an
 * embedded CefSharp browser. Accepting, or a confirmed decline, raises CloseWindowEventHandler,
 * which the owner wires to the window's CloseWindow. Accepting also stores the acceptance in
 * settings and sets IsAccepted, which the owner reads after the window closes. The window hosts a
 * WinForms BrowserForm inside a WindowsFormsHost and loads the HTML passed to its constructor once
 * the browser reports initialization.
 */
using System;
using System.Windows.Input;
using CefSharp;
using CefSharp.WinForms;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Configuration;
using System.Windows.Forms.Integration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Culture;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.WPF;

namespace Lornetec.CompareTool.TermsAndConditions;

public class TermsAndConditionsViewModel : LornetecViewModelBase
{
    public TermsAndConditionsViewModel(IDialogService dialogService, IWindowConfigurationProvider windowConfigurationProvider)
        : base(windowConfigurationProvider)
    {
        _dialogService = dialogService;
        // Starts false and is not changed anywhere else in this class.
        AcceptButtonEnabled = false;
        DeclineCommand = new SafeCommand(_ => Decline(), _ => true);
    }

    public EventHandler? CloseWindowEventHandler;

    private readonly IDialogService _dialogService;
    private bool _acceptButtonEnabled;
    private bool _isAccepted;
    public bool IsAccepted => _isAccepted;

    public bool AcceptButtonEnabled
    {
        get => _acceptButtonEnabled;
        set
        {
            _acceptButtonEnabled = value;
            OnPropertyChanged(nameof(AcceptButtonEnabled));
        }
    }
        
    public SafeCommand AcceptCommand => new(_ => Accept(), _ => true);
    public ICommand DeclineCommand { get; }
        
    private void Close()
    {
        CloseWindowEventHandler?.Invoke(this,EventArgs.Empty);
    }
        
    /// <summary>
    /// Closes only when the user answers yes; IsAccepted stays false, so the owner sees no
    /// acceptance.
    /// </summary>
    private void Decline()
    {
        var messageBoxResult = _dialogService.AskYesNoQuestion(Messages.Terms_Decline_Confirm, GetType());
        if (messageBoxResult == true)
        {
            Close();
        }
    }
        
    /// <summary>
    /// The flag is set before Close so that a Closed handler reading IsAccepted already sees true.
    /// </summary>
    private void Accept()
    {
        Configuration.Settings.WereTermsAndConditionsAccepted.Value = true;
        _isAccepted = true;
        Close();
    }
        
}

public partial class TermsAndConditionsWindow : LornetecWindowBase
{
    private BrowserForm _browserComponent = null!;
    private readonly string _param;

    public TermsAndConditionsWindow(string param)
    {
        InitializeComponent();
        _param = param;
        InitBrowser();
        Closed += CloseWindow;
    }

    /// <summary>
    /// TopLevel must be false for a Form to be placed as a child control inside the
    /// WindowsFormsHost.
    /// </summary>
    private void InitBrowser()
    {
        _browserComponent = new BrowserForm
        {
            KeyPreview = true,
            TopLevel = false,
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None
        };
        winFormsHost.Child = _browserComponent;
        _browserComponent.Browser.IsBrowserInitializedChanged += OnBrowserOnIsBrowserInitializedChanged;
        _browserComponent.Browser.LifeSpanHandler = new CustomLifeSpanHandler();
    }

    /// <summary>
    /// Loading waits for this event because the browser cannot load content before it is
    /// initialized.
    /// </summary>
    private void OnBrowserOnIsBrowserInitializedChanged(object? sender, EventArgs e)
    {
        var t = e != null;
        if (t)
        {
            _browserComponent.Browser.LoadHtml(_param, "https://app.example");
        }
    }

    /// <summary>
    /// Runs on the window's own Closed event and when the view model requests closing. In either
    /// case it detaches the browser handler and disposes the browser form.
    /// </summary>
    public void CloseWindow(object? sender, EventArgs e)
    {
        _browserComponent.Browser.IsBrowserInitializedChanged -= OnBrowserOnIsBrowserInitializedChanged;
        _browserComponent.Dispose();
        this.Close();
    }
}
