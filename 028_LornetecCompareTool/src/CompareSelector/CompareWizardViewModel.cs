/*
 * Tracks the wizard's current step for binding and notifies listeners only when a different step
 * is set.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.MvvmWizard.Controls;

namespace Lornetec.CompareTool.CompareSelector;

public class CompareWizardViewModel : ObservableRecipient
{
    private WizardStep? _currentStep;
    /// <summary>
    /// Each read of this property builds a new RelayCommand instance.
    /// </summary>
    public ICommand FinishCommand => new RelayCommand(Finish);

    public WizardStep? CurrentStep
    {
        get => _currentStep;
        set
        {
            // Static Equals accepts null on either side, so clearing an already empty step raises
            // no notification.
            if (Equals(value, _currentStep))
            {
                return;
            }

            _currentStep = value;
            OnPropertyChanged(nameof(CurrentStep));
        }
    }

    private void Finish()
    {
    }
}
