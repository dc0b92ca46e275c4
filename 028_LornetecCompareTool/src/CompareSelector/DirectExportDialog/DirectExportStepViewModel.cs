/*
 * Drives the wizard step that offers to open or save a finished direct-export result, and lists
 * further save options for it. The step gets its export result and preprocessed comparison context
 * in one of two ways: from the wizard's shared context in OnTransitedTo, or from a direct
 * StartExternal call. Both paths fill the same fields, build the additional save options, announce
 * the step header and raise change notifications. The Open and Save commands hand those fields to
 * DirectExportQuickAction.Perform and close the tab through the messenger when it reports success.
 * One of the two entry points must therefore run before either command.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.CompareSelector.DirectExportDialog;

public class DirectExportStepViewModel : StepViewModelBase
{
    /// <summary>
    /// Identifies the tab in the header and close messages sent through WeakReferenceMessenger.
    /// </summary>
    readonly TabId tabId;
    readonly DirectExportQuickAction quickAction;
    readonly AdditionalSaveOptionBuilder.Factory additionalSaveOptionViewModelFactory;

    bool doNotShowAgain;
    /// <summary>
    /// Both stay null until OnTransitedTo or StartExternal sets them; SaveOrOpen asserts that they
    /// are set.
    /// </summary>
    DirectExportPostProcessorResult? configuration;
    PreprocessedComparisonContext? preprocessedComparisonContext;
    bool isNotShowAgainSectionVisible;
    readonly ICommand cmdOpen;
    readonly ICommand cmdSave;
    /// <summary>
    /// Replaced wholesale in each start path rather than edited in place, so bindings learn of the
    /// change only from the explicit OnPropertyChanged calls.
    /// </summary>
    ObservableCollection<AdditionalSaveOptionViewModel> additionalSaveOptions = [];
    string leftFileDisplayName = "";
    string rightFileDisplayName = "";
    /// <summary>
    /// Starts at 100 and raises change notification through SetProperty when set.
    /// </summary>
    decimal progress = 100;

    public DirectExportStepViewModel(
        TabId tabId,
        DirectExportQuickAction quickAction,
        AdditionalSaveOptionBuilder.Factory additionalSaveOptionViewModelFactory)
    {
        this.tabId = tabId;
        this.quickAction = quickAction;
        this.additionalSaveOptionViewModelFactory = additionalSaveOptionViewModelFactory;
        cmdOpen = new RelayCommand(Open);
        cmdSave = new RelayCommand(Save);
    }

    public string Title => Lornetec.Culture.ComparisonProgress.Direct_Export_Step_Header;

    public string NotShowAgainMsg => Lornetec.Culture.Messages.ExportDialog_RememberMyChoice;

    /// <summary>
    /// This property and the other private-setter properties raise no notification themselves; the
    /// start methods raise it once all values are in place.
    /// </summary>
    public bool IsNotShowAgainSectionVisible
    {
        get => isNotShowAgainSectionVisible;
        private set => isNotShowAgainSectionVisible = value;
    }

    public ICommand OpenCommand => cmdOpen;
    public ICommand SaveCommand => cmdSave;

    /// <summary>
    /// Derived from the collection, so it has to be re-raised whenever AdditionalSaveOptions is
    /// replaced.
    /// </summary>
    public bool AdditionalSaveOptionsVisible => AdditionalSaveOptions.Any();

    public ObservableCollection<AdditionalSaveOptionViewModel> AdditionalSaveOptions
    {
        get => additionalSaveOptions;
        private set => additionalSaveOptions = value;
    }

    public bool DoNotShowAgain
    {
        get => doNotShowAgain;
        set => SetProperty(ref doNotShowAgain, value, nameof(DoNotShowAgain));
    }

    public string LeftFileDisplayName
    {
        get => leftFileDisplayName;
        private set => leftFileDisplayName = value;
    }

    public string RightFileDisplayName
    {
        get => rightFileDisplayName;
        private set => rightFileDisplayName = value;
    }

    public decimal Progress
    {
        get => progress;
        set => SetProperty(ref progress, value, nameof(Progress));
    }

    public override async Task OnTransitedTo(TransitionContext transitionContext)
    {
        await base.OnTransitedTo(transitionContext);

        // Extract configuration, preprocessedComparisonContext
        configuration = (DirectExportPostProcessorResult)transitionContext.SharedContext[
            "DirectExportPostProcessorResult"];
        // Each shared-context entry is cast to its expected type, so an entry of another type
        // makes the cast throw.
        preprocessedComparisonContext = (PreprocessedComparisonContext)transitionContext.SharedContext[
            "PreprocessedComparisonContext"];

        FileName leftFileName = preprocessedComparisonContext.LeftInput.DisplayFileName;
        LeftFileDisplayName = leftFileName.ToString();
        RightFileDisplayName = preprocessedComparisonContext.RightInput.DisplayFileName.ToString();

        // The remember-choice checkbox is shown only when the quick action supports remembering
        // the choice.
        IsNotShowAgainSectionVisible = quickAction.CanRememberChoice;

        // Show header
        WeakReferenceMessenger.Default.Send(
            new WizardStepChangedMessage(tabId, Title, leftFileName.Extension.ToString()));

        // A builder is made for this comparison, and Close is handed to the options it produces so
        // that choosing one of them can close this tab.
        AdditionalSaveOptionBuilder saveOptionBuilder = additionalSaveOptionViewModelFactory.Invoke(
            preprocessedComparisonContext);

        // The output name is resolved from the context using the extension of the export result
        // file.
        FileName outputFilename = DirectExportQuickAction.ResolveOutputFileName(
            preprocessedComparisonContext, configuration.ResultFilePath.Extension);
        IEnumerable<AdditionalSaveOptionViewModel> additionalSaveOptionViewModels = saveOptionBuilder.GetAdditionalSaveOptions(
            configuration.ResultFilePath, outputFilename, Close);
        AdditionalSaveOptions = new ObservableCollection<AdditionalSaveOptionViewModel>(
            additionalSaveOptionViewModels);

        // Raised only after every field above is updated, so bindings read a consistent set of
        // values.
        OnPropertyChanged(nameof(LeftFileDisplayName));
        OnPropertyChanged(nameof(RightFileDisplayName));
        OnPropertyChanged(nameof(IsNotShowAgainSectionVisible));
        OnPropertyChanged(nameof(AdditionalSaveOptions));
        OnPropertyChanged(nameof(AdditionalSaveOptionsVisible));
    }

    void Open()
    {
        // The tab closes only when Perform returns true; on false it stays open so the user can
        // choose again.
        if (SaveOrOpen(RedlineTrackChangesBehaviour.Open))
            Close();
    }

    void Save()
    {
        if (SaveOrOpen(RedlineTrackChangesBehaviour.Save))
            Close();
    }

    /// <summary>
    /// Sends the close request for this step's tab through the default messenger.
    /// </summary>
    void Close() => WeakReferenceMessenger.Default.Send(new CloseTabMessage(tabId));

    /// <summary>
    /// DoNotShowAgain is passed to Perform along with the behaviour. AssertNotNull catches a
    /// command run before either start method has set the fields.
    /// </summary>
    bool SaveOrOpen(RedlineTrackChangesBehaviour behaviour)
        => quickAction.Perform(
            behaviour,
            configuration.AssertNotNull(),
            preprocessedComparisonContext.AssertNotNull(),
            DoNotShowAgain);

    /// <summary>
    /// Entry point outside the wizard transition; it mirrors OnTransitedTo but takes the export
    /// result and context directly instead of reading the shared context.
    /// </summary>
    public void StartExternal(
        DirectExportPostProcessorResult configuration,
        PreprocessedComparisonContext preprocessedComparisonContext)
    {
        this.configuration = configuration;
        this.preprocessedComparisonContext = preprocessedComparisonContext;

        FileName leftFileName = preprocessedComparisonContext.LeftInput.DisplayFileName;
        LeftFileDisplayName = leftFileName.ToString();
        RightFileDisplayName = preprocessedComparisonContext.RightInput.DisplayFileName.ToString();

        IsNotShowAgainSectionVisible = quickAction.CanRememberChoice;

        // Show header
        WeakReferenceMessenger.Default.Send(
            new WizardStepChangedMessage(tabId, Title, leftFileName.Extension.ToString()));

        AdditionalSaveOptionBuilder saveOptionBuilder = additionalSaveOptionViewModelFactory.Invoke(
            preprocessedComparisonContext);

        // The parameter shadows the field, so the field is reached with "this"; after the
        // assignment above both hold the same object.
        FileName outputFilename = DirectExportQuickAction.ResolveOutputFileName(
            preprocessedComparisonContext, this.configuration.ResultFilePath.Extension);
        IEnumerable<AdditionalSaveOptionViewModel> additionalSaveOptionViewModels = saveOptionBuilder.GetAdditionalSaveOptions(
            this.configuration.ResultFilePath, outputFilename, Close);
        AdditionalSaveOptions = new ObservableCollection<AdditionalSaveOptionViewModel>(
            additionalSaveOptionViewModels);

        OnPropertyChanged(nameof(LeftFileDisplayName));
        OnPropertyChanged(nameof(RightFileDisplayName));
        OnPropertyChanged(nameof(IsNotShowAgainSectionVisible));
        OnPropertyChanged(nameof(AdditionalSaveOptions));
        OnPropertyChanged(nameof(AdditionalSaveOptionsVisible));
    }
}
