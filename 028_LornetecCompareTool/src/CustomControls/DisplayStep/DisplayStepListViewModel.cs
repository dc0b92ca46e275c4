/*
 * Keeps an ordered list of display steps and raises change notices for Steps and ActiveSteps,
 * forwarding each step's State changes as changes of ActiveSteps.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.Utilities.NetStandard.Extensions;


namespace Lornetec.CompareTool.CustomControls.DisplayStep;

/// <summary>
/// The viewmodel that holds the overall state of display steps.
/// </summary>
/// <remarks>
/// For a complete list of the step data flow, please refer to <see cref="ComparisonWindowViewModelFactory.Create"/>.
/// </remarks>
public class DisplayStepListViewModel : ObservableObject
{
    private readonly List<DisplayStep> _steps = new();
    public IReadOnlyCollection<DisplayStep> Steps => _steps;
    /// <summary>
    /// Filtered anew on each read, so Skipped and UpstreamFailed steps drop out as soon as their
    /// State changes.
    /// </summary>
    public IReadOnlyCollection<DisplayStep> ActiveSteps => _steps.Where(s => s.State != DisplayStepState.Skipped && s.State != DisplayStepState.UpstreamFailed).AsReadOnlyList();

    public void AddSteps(IEnumerable<DisplayStep> steps)
    {
        var list = steps.AsList();
        foreach (var step in list)
        {
            // Each added step's notifications are watched so that its State changes reach
            // ActiveSteps listeners.
            step.PropertyChanging += OnDisplayStepStateChanging;
            step.PropertyChanged += OnDisplayStepStateChangedOrPreviewChanged;
        }
        // Changing is raised before the add and Changed after it, so listeners see the old and the
        // new collections on either side of AddRange.
        OnPropertyChanging(nameof(Steps));
        OnPropertyChanging(nameof(ActiveSteps));

        _steps.AddRange(list);

        OnPropertyChanged(nameof(Steps));
        OnPropertyChanged(nameof(ActiveSteps));
    }

    private void OnDisplayStepStateChanging(object? sender, System.ComponentModel.PropertyChangingEventArgs e)
    {
        // A null property name means all properties changed, so it is handled like a State change.
        if (e.PropertyName is null or nameof(DisplayStep.State))
        {
            OnPropertyChanging(nameof(ActiveSteps));
        }
    }

    private void OnDisplayStepStateChangedOrPreviewChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is null or nameof(DisplayStep.State))
        {
            OnPropertyChanged(nameof(ActiveSteps));
        }
    }
}
