namespace Lornetec.CompareTool.Activation;

/// <summary>
/// Steps of the activation wizard; the member names are the wizard's step names, so a step is
/// looked up by <c>nameof</c>/<c>ToString</c> of its member.
/// </summary>
public enum ActivationFlow
{
    InitialStep,
    ProductKey,
    PurchaseStep,
    TrialStep,
    SummaryStep
}
