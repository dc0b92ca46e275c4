/*
 * Wraps one input file as a row in the file-choice dialogs. It holds the modified and author text
 * it was built with, plus three observable selection flags. The dialog service creates the rows,
 * the pair view model sets IsOlderSelected and IsNewerSelected, and the bulk dialog uses
 * IsChecked. Support, tooltip and icon are worked out again from the file's display name on every
 * read.
 */
using System;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WPF.Extensions;

namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;

public class MultiSelectItem : ObservableObject
{
    /// <summary>
    /// Never reassigned, so the name-derived properties below stay stable and need no change
    /// notification.
    /// </summary>
    private readonly IInputFile _InputFile;
    private readonly string? _modifiedText;
    private readonly string? _authorText;
    private bool _isChecked;
    private bool _isOlderSelected;
    private bool _isNewerSelected;

    public MultiSelectItem(IInputFile inputFile, string? modifiedText = null, string? authorText = null)
    {
        _InputFile = inputFile;
        _modifiedText = modifiedText;
        _authorText = authorText;
    }

    public IInputFile InputFile => _InputFile;

    public string? ModifiedText => _modifiedText;

    public string? AuthorText => _authorText;

    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }

    /// <summary>
    /// Icon lookup failures go to the shared exception handler and yield null, so the row renders
    /// without an icon instead of the binding throwing.
    /// </summary>
    public ImageSource? FileType
    {
        get
        {
            try
            {
                return InputFile.DisplayFileName.ToString().GetNewIcon();
            }
            catch (Exception e)
            {
                ExceptionsPubSub.Instance.RequestHandling(e);

                return null;
            }
        }
    }

    public bool IsOlderSelected
    {
        get => _isOlderSelected;
        set => SetProperty(ref _isOlderSelected, value);
    }

    public bool IsNewerSelected
    {
        get => _isNewerSelected;
        set => SetProperty(ref _isNewerSelected, value);
    }

    public string? DisplayName => InputFile.DisplayFileName.ToString();

    public bool CanBeSelected => IsSupported;

    /// <summary>
    /// Empty when supported, so ToolTipEnabled is false and selectable rows show no tooltip.
    /// </summary>
    public string? ToolTip => IsSupported ? string.Empty : "File type not supported";

    public bool ToolTipEnabled => !ToolTip.IsNullOrEmpty();

    public bool IsSupported => InputFile.DisplayFileName.ToString().IsSupportedDocument();
}
