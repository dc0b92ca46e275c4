#nullable enable
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.CompareSelector;

public class TextInputViewModel : ObservableRecipient
{
    private readonly FileSelectorControlViewModel parentViewModel;

    public TextInputViewModel(FileSelectorControlViewModel parentViewModel)
    {
        this.parentViewModel = parentViewModel;
    }

    public string? TextContent
    {
        get;
        set
        {
            // SetProperty returns false when the value is unchanged, so the parent is refreshed
            // only on a real change.
            if (!SetProperty(ref field, value))
                return;

            parentViewModel.ParentViewModel.RefreshUiAfterInputChanged();
            parentViewModel.NotifyTextInputUpdated();
        }
    }

    public bool IsEmpty => string.IsNullOrEmpty(TextContent);

    /// <summary>
    /// Clear sets an empty string rather than null, so AsInputFile still writes a file afterwards.
    /// </summary>
    public void Clear() => TextContent = string.Empty;

    /// <summary>
    /// Writes the entered text to a temporary <c>.txt</c> file and returns it as a
    /// <see cref="LocalInputFile"/>. Returns <c>null</c> when no text has been entered.
    /// </summary>
    public LocalInputFile? AsInputFile()
    {
        // Only null counts as no text; an empty string still produces a temp file, although
        // IsEmpty reports true for it.
        if (TextContent is null)
            return null;

        var fileName = FileName.Create("textInput", FileExtension.Txt);
        var tempFile = TempFileFactory.Default.FromContent(fileName, TextContent);
        return new LocalInputFile((string)tempFile.FilePath);
    }
}
