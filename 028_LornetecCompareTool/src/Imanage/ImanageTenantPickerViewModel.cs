/*
 * Backs a dialog for picking one endpoint from a list of URLs. InitializeFromUrls rebuilds the
 * list, flags entries whose normalized URL equals the normalized default, and preselects the
 * default or else the first entry. Changing the selection refreshes OK's availability, and OK or
 * Cancel sets DialogResult for the view to act on.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Culture.il8n;

namespace Lornetec.CompareTool.Imanage;

public sealed class ImanageTenantPickerViewModel : LornetecViewModelBase
{
    public sealed class EndpointOption
    {
        public string Name { get; init; } = "";
        public string Url { get; init; } = "";
        public bool IsDefault { get; init; }

        public string DisplayName => IsDefault ? $"{Name} (default)" : Name;
    }

    private readonly ObservableCollection<EndpointOption> _endpoints = [];
    private EndpointOption? _selectedEndpoint;
    private bool? _dialogResult;
    private readonly IRelayCommand _okCommand;
    private readonly IRelayCommand _cancelCommand;

    public ObservableCollection<EndpointOption> Endpoints => _endpoints;

    public EndpointOption? SelectedEndpoint
    {
        get => _selectedEndpoint;
        set
        {
            // EndpointOption does not override Equals, so this is reference equality; assigning
            // the same instance again raises no notification.
            if (Equals(value, _selectedEndpoint)) return;
            _selectedEndpoint = value;
            OnPropertyChanged(nameof(SelectedEndpoint));
            // OK is enabled only while an endpoint is selected, so CanOk has to be queried again
            // whenever the selection changes.
            OkCommand.NotifyCanExecuteChanged();
        }
    }

    public bool? DialogResult
    {
        get => _dialogResult;
        private set
        {
            if (_dialogResult == value) return;
            _dialogResult = value;
            OnPropertyChanged(nameof(DialogResult));
        }
    }

    public IRelayCommand OkCommand => _okCommand;
    public IRelayCommand CancelCommand => _cancelCommand;

    public ImanageTenantPickerViewModel(IWindowConfigurationProvider windowConfigurationProvider)
        : base(windowConfigurationProvider)
    {
        _okCommand = new RelayCommand(OnOk, CanOk);
        _cancelCommand = new RelayCommand(OnCancel);
    }

    /// <summary>
    /// Populates the endpoint list from a set of URLs, marking the one matching
    /// <paramref name="defaultUrl"/> as the default. The default entry is pre-selected,
    /// otherwise the first entry.
    /// </summary>
    public void InitializeFromUrls(IReadOnlyList<string> urls, string? defaultUrl)
    {
        // Clearing first makes repeated calls replace the list rather than append to it; with no
        // URLs, SelectedEndpoint becomes null and OK is disabled.
        Endpoints.Clear();

        string? normalizedDefault = defaultUrl is not null ? Normalize(defaultUrl) : null;

        foreach (string url in urls)
        {
            string name = ExtractHostLabel(url);
            // If several URLs normalize to the default, all of them are flagged, and the first of
            // those is selected.
            bool isDefault = normalizedDefault is not null && Normalize(url) == normalizedDefault;
            Endpoints.Add(new EndpointOption { Url = url, Name = name, IsDefault = isDefault });
        }

        SelectedEndpoint = Endpoints.FirstOrDefault(e => e.IsDefault) ?? Endpoints.FirstOrDefault();
    }

    private static string Normalize(string url)
    {
        // A string that Uri cannot parse falls back to trimmed, slash-stripped, lower-cased text,
        // so it can still match a default written the same way.
        try
        {
            // Build a normalized key as scheme://host[:port]/path (no query/fragment, no
            // trailing slash) so URLs that differ only in those parts match the same endpoint.
            var builder = new UriBuilder(new Uri(url)) { Fragment = string.Empty, Query = string.Empty };
            return builder.Uri.GetLeftPart(UriPartial.Path).TrimEnd('/').ToLowerInvariant();
        }
        catch { return url.Trim().TrimEnd('/').ToLowerInvariant(); }
    }

    private static string ExtractHostLabel(string url)
    {
        // A URL that Uri cannot parse is shown by its full text instead of a host name.
        try { return new Uri(url).Host; }
        catch { return url; }
    }

    private void OnOk() => DialogResult = true;
    private bool CanOk() => SelectedEndpoint != null;
    private void OnCancel() => DialogResult = false;
}
