using Lornetec.CompareRunner;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.CompareTool.Messaging;
using Lornetec.ExceptionHandling;
using Lornetec.Identity;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

/// <summary>
/// Collaborators shared between side view models.
/// </summary>
public record SideViewModelDependencies(
    IDocumentPreparationRunner PreparationRunner,
    InputPasswordProvider InputPasswordProvider,
    ICompareSelectorSessionMessenger SessionMessenger,
    IGlobalMessenger GlobalMessenger,
    Func<CompareSelectorSessionId> SessionIdProvider,
    Func<OcrUiOption> OcrOptionProvider,
    Func<ComparisonOutput> ComparisonOutputProvider,
    Func<LicensedFeatures> LicensedFeatures,
    MipInteractiveSignIn? MipSignIn = null);
