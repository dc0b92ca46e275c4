using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.Utilities.NetStandard;
using System;

namespace Lornetec.CompareTool.CustomControls.DisplayStep;

/// <summary>
/// A "step" in the comparison process. Used to hold and display information relating to a specific step in the comparison process.
/// </summary>
public partial class DisplayStep : ObservableObject
{
    public required ComparisonId Comparison;

    /// <summary>
    /// The name of the step.
    /// </summary>
    private readonly string _name;
    public required string Name
    {
        get => _name;
        init => _name = value;
    }

    /// <summary>
    /// The status of the step.
    /// </summary>
    /// <remarks>
    /// We use <see cref="ObservablePropertyAttribute"/> to ensure that any changes to <see cref="State"/> notify the UI that something changed.
    /// In addition, we use the <see cref="NotifyPropertyChangedForAttribute"/> to ensure that the UI is notified when one of the following
    /// computed properties is changed:
    /// <list type="bullet">
    /// <item><see cref="IsInProgress"/></item>
    /// <item><see cref="IsSucceeded"/></item>
    /// <item><see cref="IsFailed"/></item>
    /// <item><see cref="IsFinished"/></item>
    /// </list>
    /// </remarks>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsInProgress))]
    [NotifyPropertyChangedFor(nameof(IsFinished))]
    [NotifyPropertyChangedFor(nameof(IsFailed))]
    [NotifyPropertyChangedFor(nameof(IsSucceeded))]
    private DisplayStepState _state;
    /// <summary>
    /// Each computed flag maps every known state explicitly; a state value outside the enum throws
    /// when read, so adding a state needs a new arm in all four switches.
    /// </summary>
    public bool IsInProgress => State switch
    {
        DisplayStepState.Queued => false,
        DisplayStepState.Started => true,
        DisplayStepState.Completed => false,
        DisplayStepState.Skipped => false,
        DisplayStepState.Failed => false,
        DisplayStepState.UpstreamFailed => false,
        _ => throw new ArgumentOutOfRangeException()
    };
    /// <summary>
    /// Finished covers success and failure alike: Completed, Skipped, Failed and UpstreamFailed.
    /// </summary>
    public bool IsFinished => State switch
    {
        DisplayStepState.Queued => false,
        DisplayStepState.Started => false,
        DisplayStepState.Completed => true,
        DisplayStepState.Skipped => true,
        DisplayStepState.Failed => true,
        DisplayStepState.UpstreamFailed => true,
        _ => throw new ArgumentOutOfRangeException()
    };
    /// <summary>
    /// UpstreamFailed counts as failed even though this step did not fail itself.
    /// </summary>
    public bool IsFailed => State switch
    {
        DisplayStepState.Queued => false,
        DisplayStepState.Started => false,
        DisplayStepState.Completed => false,
        DisplayStepState.Skipped => false,
        DisplayStepState.Failed => true,
        DisplayStepState.UpstreamFailed => true,
        _ => throw new ArgumentOutOfRangeException()
    };
    /// <summary>
    /// Skipped counts as succeeded, so IsSucceeded and IsFailed are never both true, and both are
    /// false while Queued or Started.
    /// </summary>
    public bool IsSucceeded => State switch
    {
        DisplayStepState.Queued => false,
        DisplayStepState.Started => false,
        DisplayStepState.Completed => true,
        DisplayStepState.Skipped => true,
        DisplayStepState.Failed => false,
        DisplayStepState.UpstreamFailed => false,
        _ => throw new ArgumentOutOfRangeException()
    };

    /// <summary>
    /// The estimated amount of time for a given step to complete relative to the comparison document.
    /// </summary>
    [ObservableProperty]
    private TimeSpan _timeEstimate = TimeSpan.FromMilliseconds(500);
}
