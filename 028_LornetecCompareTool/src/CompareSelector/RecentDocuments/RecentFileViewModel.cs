/*
 * Wraps one recent-file record for a list row, exposing its name, a relative last-used text, an
 * icon and a selection flag. IsSelected and IsChecked share one backing field, so a change through
 * either one raises notifications for both.
 */
using System;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareTool.Recent;
using Lornetec.ExceptionHandling;
using Lornetec.WPF.Extensions;

namespace Lornetec.CompareTool.CompareSelector.RecentDocuments;

public class RecentFileViewModel(RecentFile recentFile) : ObservableObject
{
    private bool _isSelected;

    public RecentFile RecentFile { get; private set; } = recentFile;
    public string FileName => RecentFile.FileName.ToString();
    public DateTime? LastUsed => RecentFile.Timestamp;
    public string DisplayName => FileName;
    /// <summary>
    /// The text is null when the record has no timestamp; otherwise the timestamp is formatted
    /// relative to the current local time.
    /// </summary>
    public string? ModifiedText => LastUsed is { } lastUsed
        ? TimeAgoConverter.Format(lastUsed, DateTime.Now)
        : null;
    public string? AuthorText => null;
    public bool IsSupported => true;
    public ImageSource FileType
    {
        get
        {
            try
            {
                return FileName.GetNewIcon();
            }
            catch (Exception exception)
            {
                // An icon lookup failure is reported as a warning, and the row gets a null icon
                // instead of the exception reaching the binding.
                ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Warning);
                return null!;
            }
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Unchanged values return early, so no notifications are raised.
            if (value == _isSelected) return;

            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
            OnPropertyChanged(nameof(IsChecked));
        }
    }

    public bool IsChecked
    {
        get => _isSelected;
        set => IsSelected = value;
    }
}
