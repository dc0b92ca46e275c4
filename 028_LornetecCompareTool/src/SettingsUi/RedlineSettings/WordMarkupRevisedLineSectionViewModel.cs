/*
 * View model for choosing where a revised-line mark goes (none, left or right) from a drop-down,
 * plus flags that show the left or right preview. Choosing a different option stores the new mark,
 * notifies the selection and both preview flags, and fires SettingsChangedEventHandler.
 * ToMarkSettings and FromMarkSettings convert to and from RedlineRevisedLineStyle. Loading
 * notifies bindings but does not fire the settings-changed event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.Docx.Common.Settings;
using Lornetec.WPF;
using static Lornetec.Culture.Settings;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

public class WordMarkupRevisedLineSectionViewModel : ObservableRecipient, IDisposable
{
    public EventHandler? SettingsChangedEventHandler;

    /// <summary>
    /// Starts at the enum's default value until a selection or FromMarkSettings sets it.
    /// </summary>
    private WordMarkupRevisedLineMark _selectedRevisedLineMark;

    public WordMarkupRevisedLineSectionViewModel()
    {
        InitialiseCollections();
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    private void InitialiseCollections()
    {
        RevisedLineOptions = CreateRevisedLineMarkOptions();
    }

    public DropDownOptions<WordMarkupRevisedLineMark> RevisedLineOptions { get; private set; }

    private static DropDownOptions<WordMarkupRevisedLineMark> CreateRevisedLineMarkOptions()
    {
        return new()
        {
            (WordMarkupRevisedLineMark.None, Redline_RevisedLine_None),
            (WordMarkupRevisedLineMark.Left, Redline_RevisedLine_Left),
            (WordMarkupRevisedLineMark.Right, Redline_RevisedLine_Right),
        };
    }

    public DropDownOption<WordMarkupRevisedLineMark>? SelectedRevisedLineMark
    {
        // Maps the stored mark back to its drop-down option.
        get => RevisedLineOptions.GetOption(_selectedRevisedLineMark);
        set
        {
            // A null selection is ignored and the current mark is kept.
            if (value == null)
            {
                return;
            }

            // The option's underlying mark is compared, so choosing the same mark again raises
            // nothing.
            if (!SetProperty(ref _selectedRevisedLineMark, value.Value, nameof(SelectedRevisedLineMark)))
            {
                return;
            }

            OnPropertyChanged(nameof(RevisedLinePreviewLeftVisible));
            OnPropertyChanged(nameof(RevisedLinePreviewRightVisible));
            OnPropertyChanged(nameof(SelectedRevisedLineMark));

            RaiseSettingsChanged();
        }
    }

    /// <summary>
    /// With None, both preview flags are false.
    /// </summary>
    public bool RevisedLinePreviewLeftVisible => _selectedRevisedLineMark == WordMarkupRevisedLineMark.Left;

    public bool RevisedLinePreviewRightVisible => _selectedRevisedLineMark == WordMarkupRevisedLineMark.Right;

    private void RaiseSettingsChanged()
    {
        SettingsChangedEventHandler?.Invoke(this, EventArgs.Empty);
    }

    public RedlineRevisedLineStyle? ToMarkSettings()
    {
        return new RedlineRevisedLineStyle()
        {
            Mark = _selectedRevisedLineMark,
        };
    }

    public void FromMarkSettings(RedlineRevisedLineStyle markStyle)
    {
        // Written directly, so loading raises no SettingsChanged.
        _selectedRevisedLineMark = markStyle.Mark;

        OnPropertyChanged(nameof(SelectedRevisedLineMark));
        OnPropertyChanged(nameof(RevisedLinePreviewLeftVisible));
        OnPropertyChanged(nameof(RevisedLinePreviewRightVisible));
    }
}
