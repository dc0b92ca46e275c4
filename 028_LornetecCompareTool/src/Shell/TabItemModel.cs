using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ElraVan.Hosting.Avalonia;
using Lornetec.CompareTool.Ioc;
using Lornetec.CompareTool.Shell.Content;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.ComparisonDisplay;

/// <summary>
/// One tab of the shell window: its identity, its header, its native content and the child
/// scope that owns what the content needs.
/// </summary>
public class TabItemModel : ObservableObject, IAsyncDisposable
{
    private string _header;
    private string? _customHeader;
    private string _icon;
    private string? _selectionStatus;
    private int _tabIndex;
    private bool _isRenaming;

    public TabItemModel(TabId id, string header, INativeTabContent content, IocContainer scope, string icon = "")
    {
        Id = id;
        _header = header;
        Content = content;
        Scope = scope;
        _icon = icon;
        OpenedAt = DateTimeOffset.Now;
    }

    public TabId Id { get; }

    public INativeTabContent Content { get; }

    /// <summary>The child scope the tab's content was resolved from; disposed with the tab.</summary>
    public IocContainer Scope { get; }

    public DateTimeOffset OpenedAt { get; }

    /// <summary>The title shown on the tab: the user's rename when there is one, else the default header.</summary>
    public string Header
    {
        get => _customHeader ?? _header;
        set
        {
            if (_header == value) return;
            _header = value;
            OnPropertyChanged();
        }
    }

    /// <summary>The user's rename of the tab; null while the tab keeps its default header.</summary>
    public string? CustomHeader
    {
        get => _customHeader;
        set
        {
            if (!SetProperty(ref _customHeader, value)) return;
            OnPropertyChanged(nameof(Header));
        }
    }

    public string Icon
    {
        get => _icon;
        set => SetProperty(ref _icon, value);
    }

    public string? SelectionStatus
    {
        get => _selectionStatus;
        set => SetProperty(ref _selectionStatus, value);
    }

    /// <summary>1-based position of the tab in its window.</summary>
    public int TabIndex
    {
        get => _tabIndex;
        set => SetProperty(ref _tabIndex, value);
    }

    public bool IsRenaming
    {
        get => _isRenaming;
        set => SetProperty(ref _isRenaming, value);
    }

    /// <summary>The comparison run the tab shows, if any.</summary>
    public ComparisonRunScope? Run { get; set; }

    /// <summary>The share of the run this tab holds; released when the tab is disposed.</summary>
    public IDisposable? OwnedRun { get; set; }

    /// <summary>The comparison shown by a comparison viewer tab; null for any other tab.</summary>
    public ComparisonWindowContext? Comparison =>
        Content is ComparisonTabContent ? Scope.Resolve<ComparisonWindowContext>() : null;

    /// <summary>
    /// A comparison viewer is classified by its output; any other tab by its content.
    /// </summary>
    public TabKind Kind => Comparison is { } comparison
        ? TabKinds.ForOutput(comparison.Context.OutputType)
        : (Content as NativeTabContentBase)?.Kind ?? TabKind.Unknown;

    public bool IsCompareSelector => Kind == TabKind.CompareSelector;

    public async ValueTask DisposeAsync()
    {
        OwnedRun?.Dispose();
        OwnedRun = null;
        await Scope.DisposeAsync();
    }
}
