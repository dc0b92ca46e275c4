/*
 * Shows a dropdown of recently used documents. RecentDocumentsViewModel reads RecentFile records
 * from IRecentDocumentsService and wraps each one in a RecentDocumentItemViewModel. It exposes
 * them through MenuItemSource, which puts a single placeholder item in place of a null or empty
 * list. The list is rebuilt when the submenu opens, when the service raises DataUpdated, and after
 * ClearRecent. Picking an item through SelectRecentDocumentCmd raises FileSelected with that file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Recent;
using Lornetec.Dms;
using Lornetec.Utilities.NetFramework.Windows;
using CommunityToolkit.Mvvm.Input;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WPF.Extensions;

namespace Lornetec.CompareTool.CompareSelector.RecentDocuments;

public class RecentDocumentItemViewModel
{
    /// <summary>
    /// Only Empty uses this constructor, so the placeholder item has a null RecentFile.
    /// </summary>
    private RecentDocumentItemViewModel()
    {
    }

    public RecentFile? RecentFile { get; }

    public RecentDocumentItemViewModel(RecentFile file)
    {
        RecentFile = file;
        FileName = file.FileName.ToString()!;
    }

    /// <summary>
    /// The URL is shown only for local files. Any other source, and the placeholder with its null
    /// RecentFile, gives an empty string, which makes TooltipEnabled false.
    /// </summary>
    public string? Tooltip => RecentFile?.Source == FileSource.Local ? RecentFile?.Url : string.Empty;
    public bool TooltipEnabled => !Tooltip.IsNullOrEmpty();
    public string FileName { get; private init; }
    public ImageSource Icon => FileName.GetNewIcon();
    /// <summary>
    /// The placeholder has IsFile false, so it gets no icon image.
    /// </summary>
    public Image? IconImage => IsFile ? new Image { Source = Icon } : null;
    public DateTime? LastUsed => RecentFile?.Timestamp;
    public bool IsFile { get; private init; } = true;

    /// <summary>
    /// Each access builds a new placeholder instance.
    /// </summary>
    public static RecentDocumentItemViewModel Empty => new() { FileName = "no recent files", IsFile = false };
}


public partial class RecentDocumentsDropdown
{
    public RecentDocumentsDropdown()
    {
        InitializeComponent();
    }

    private RecentDocumentsViewModel ViewModel => (RecentDocumentsViewModel)DataContext;

    private void DropdownOnSubmenuOpened(object sender, RoutedEventArgs e)
    {
        ViewModel.Refresh();
    }
}

public class RecentDocumentsViewModel : LornetecViewModelBase
{
    private readonly IRecentDocumentsService _recentDocumentsService;

    /// <summary>
    /// Each read of the property builds a new command instance.
    /// </summary>
    public RelayCommand<RecentFile> SelectRecentDocumentCmd => new(SelectRecentDocument);
    
    private IEnumerable<RecentDocumentItemViewModel>? recentDocuments;

    public EventHandler<RecentFile?>? FileSelected;
    public EventHandler? Closed;

    
    public RecentDocumentsViewModel(IRecentDocumentsService recentDocumentsService, 
        IWindowConfigurationProvider windowConfigurationProvider) : base(windowConfigurationProvider)
    {
        _recentDocumentsService = recentDocumentsService;
        _recentDocumentsService.DataUpdated += (s, a) => Refresh();
    }

    public void ClearRecent()
    {
        _recentDocumentsService.ClearLocalStorage();
        Refresh();
    }

    public IEnumerable<RecentDocumentItemViewModel>? RecentDocuments
    {
        get => recentDocuments;
        private set
        {
            // Each Refresh assigns a new query object, so this guard only skips re-assigning the
            // very same instance.
            if (Equals(value, recentDocuments)) return;
            recentDocuments = value;
            OnPropertyChanged(nameof(RecentDocuments));
            // MenuItemSource is derived from RecentDocuments, so its binding must be told as well.
            OnPropertyChanged(nameof(MenuItemSource));
        }
    }

    public IEnumerable<RecentDocumentItemViewModel> MenuItemSource =>
        RecentDocuments == null || !RecentDocuments.Any()
            ? new List<RecentDocumentItemViewModel> { RecentDocumentItemViewModel.Empty }
            : RecentDocuments;

    //Workaround to make tooltip trigger on dropdown open. Expected property changed
    public DateTime CurrentTime => DateTime.Now;

    public void Refresh()
    {
        // The Select is deferred, so each enumeration of RecentDocuments (for example Any in
        // MenuItemSource and then the binding) creates new item wrappers.
        RecentDocuments = _recentDocumentsService.GetFromLocalStorage().Select(f => new RecentDocumentItemViewModel(f));
        OnPropertyChanged(nameof(CurrentTime));
    }

    private void SelectRecentDocument(RecentFile? recentFile)
    {
        // A null command parameter is ignored, so FileSelected never carries null from here.
        if (recentFile is null) return;
        FileSelected?.Invoke(this, recentFile);
    }
}
