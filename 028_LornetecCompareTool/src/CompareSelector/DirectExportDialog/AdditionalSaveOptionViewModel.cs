/*
 * Binds one save option to the UI. Its command runs the supplied action on a thread-pool task and
 * sets IsLoading for the duration, which disables the command until the action returns.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.WPF;

// ReSharper disable once CheckNamespace

namespace Lornetec.CompareTool.CompareSelector.DirectExportDialog;

/// <summary>
/// Represents a command object that can be utilized in UI bindings and command bar.
/// </summary>
public class AdditionalSaveOptionViewModel : ObservableRecipient
{
    private readonly Action _commandAction;
    private readonly string _displayText;
    private bool _isLoading = false;

    public AdditionalSaveOptionViewModel(Action commandAction, string displayText)
    {
        _commandAction = commandAction;
        _displayText = displayText;
    }

    public string DisplayText => _displayText;

    /// <summary>
    /// A new SafeCommand is built on every read. Because IsLoading also raises a change for
    /// Command, bindings fetch a fresh command whose can-execute reflects the current !IsLoading.
    /// </summary>
    public ICommand Command =>
        new SafeCommand(
            _ =>
            {
                IsLoading = true;
                Task.Run(() =>
                {
                    _commandAction();
                    IsLoading = false;
                });
            },
            _ => !IsLoading);
    
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            if (value == _isLoading) return;
            _isLoading = value;

            OnPropertyChanged(nameof(IsLoading));
            OnPropertyChanged(nameof(Command));
        }
    }
}
