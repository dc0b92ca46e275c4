/*
 * Prepares the left and right inputs of a comparison as a pair and returns both prepared files. It
 * first runs a PDF structure compatibility check, which decides whether each side should be
 * stripped. It then builds preparation arguments for each side and runs them through the
 * preparation service. The two progress streams are merged into one replayed stream of steps. If
 * either side fails because of a wrong password, the retry loop either prompts for a new password
 * and prepares both sides again, or, for background jobs, throws at once with a requirement for
 * each failing file.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Reactive.Subjects;
using System.Threading;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.CompareSelector.PasswordUi;
using Lornetec.CompareTool.ComparisonExecution;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.Dms.InputFile;
using Lornetec.Docx.Common;
using log4net;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Combines the compatibility check and file preparation steps and provides the ICompareFiles.
///
/// When a public-key passworded PDF is detected and the password is not yet known,
/// an individual <see cref="PasswordRequirement"/> is emitted for each PDF input and collected into
/// a <see cref="PreparationPasswordRequiredException"/> for the caller to handle.
/// </summary>
public sealed class CombinedDocumentPreparationService(
    DocumentPreparationService filePreparationService,
    PdfStructureCompatibilityChecker compatibilityChecker,
    InputPasswordProvider inputPasswordProvider,
    PasswordInputWindowDialogService passwordInputWindowDialogService)
    : IDisposable
{
    public delegate CombinedDocumentPreparationService Factory();

    private static readonly ILog Log = LogManager.GetLogger(typeof(CombinedDocumentPreparationService));

    private static readonly JsonSerializerOptions SelectionMetadataSerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// ReplaySubject hands every earlier step to late subscribers of Updates. It is completed only
    /// after a successful preparation, so failed password attempts keep feeding the same subject
    /// across retries.
    /// </summary>
    private readonly ReplaySubject<PreparationStep> _resultSubject = new();

    public IObservable<PreparationStep> Updates => _resultSubject;

    /// <summary>
    /// Each failure caused only by wrong passwords uses up one attempt and reruns the whole
    /// preparation of both sides. If maximumPasswordAttempts starts at zero or below, nothing is
    /// prepared and InvalidPasswordException is thrown at once. Any other exception, or an
    /// aggregate that holds anything besides wrong-password errors, passes straight through.
    /// </summary>
    public async Task<(ICompareFile, ICompareFile)> PrepareDocumentsWithPasswordHandling(
        ComparisonContext comparisonContext,
        CancellationToken cancellationToken,
        int maximumPasswordAttempts = 10)
    {
        var isBackgroundJob = comparisonContext.Settings.IsBackgroundJob;

        while (maximumPasswordAttempts > 0)
        {
            try
            {
                var result = await PrepareDocuments(comparisonContext, cancellationToken).ConfigureAwait(false);

                return result;
            }
            catch (AggregateException ex) when (ex.InnerExceptions.All(e => e is PreparationPasswordIncorrectException))
            {
                maximumPasswordAttempts--;

                var incorrectExceptions = ex.InnerExceptions.Cast<PreparationPasswordIncorrectException>().ToList();

                if (isBackgroundJob)
                {
                    var requirements = incorrectExceptions
                        .Select(e =>
                        {
                            // Identity is by reference, so a file only counts as left if it is the
                            // very object held in LeftInput.
                            var isLeft = ReferenceEquals(e.InputFile, comparisonContext.LeftInput);
                            var name = e.InputFile.OriginalFileName.ToString();
                            // Reports whether a password was already stored, which lets the caller
                            // tell a wrong password from a missing one.
                            var hasPassword = inputPasswordProvider.Get(e.InputFile) != null;
                            return new PasswordRequirement(e.InputFile, isLeft, name, hasPassword);
                        })
                        .ToList();
                    throw new PreparationPasswordRequiredException(requirements);
                }

                var allCorrect = true;
                // Prompts go one file at a time in aggregate order. The first cancelled dialog
                // stops the rest and ends the retry loop.
                foreach (var inputToPassword in incorrectExceptions)
                {
                    if (!PromptForPassword(inputToPassword.InputFile))
                    {
                        allCorrect = false;
                        break;
                    }
                }

                if (!allCorrect)
                {
                    // Breaking out skips the remaining attempts and falls through to
                    // InvalidPasswordException.
                    break;
                }
            }
            catch (PreparationPasswordIncorrectException ex)
            {
                maximumPasswordAttempts--;
                if (isBackgroundJob)
                {
                    var isLeft = ReferenceEquals(ex.InputFile, comparisonContext.LeftInput);
                    var name = ex.InputFile.OriginalFileName.ToString();
                    var hasPassword = inputPasswordProvider.Get(ex.InputFile) != null;
                    throw new PreparationPasswordRequiredException(new[] { new PasswordRequirement(ex.InputFile, isLeft, name, hasPassword) });
                }

                // A declined prompt ends retries; an accepted one loops back and prepares both
                // sides again with the stored password.
                if (!PromptForPassword(ex.InputFile))
                {
                    break;
                }
            }
        }

        // Reached when attempts run out or the user declines a prompt.
        throw new InvalidPasswordException("Password is incorrect. ");
    }

    /// <summary>
    /// The dialog is prefilled with any stored password. The wrong-password message appears only
    /// when a password was already stored, meaning the last attempt used it. An accepted password
    /// is stored so the next CreateDocumentPreparationArgs call reads it. Returns false on cancel
    /// or a null password, leaving the stored value unchanged.
    /// </summary>
    private bool PromptForPassword(IInputFile key)
    {
        var current = inputPasswordProvider.Get(key);
        var error = current is null ? null : "Wrong password. Please try again.";

        var (accepted, pass) = passwordInputWindowDialogService.ShowDialog(key.OriginalFileName.ToString(), current, error);
        if (!accepted || pass is null)
            return false;

        inputPasswordProvider.Add(key, pass);
        return true;
    }

    /// <summary>
    /// The compatibility check runs first because its ShouldStripLeft and ShouldStripRight flags
    /// feed each side's arguments.
    /// </summary>
    private async Task<(ICompareFile, ICompareFile)> PrepareDocuments(
        ComparisonContext context,
        CancellationToken cancellationToken)
    {
        var compatibility = await compatibilityChecker.CheckAsync(
                    context.LeftInput,
                    context.RightInput,
                    context.Settings.OutputType,
                    (ContextId)context.Settings.Id,
                    cancellationToken).ConfigureAwait(false);

        // Both preparation results are created before either is awaited. The nested usings dispose
        // right before left, and dispose both on success and on failure.
        using (DocumentPreparationResultAsync left =
            PrepareInput(
                context.LeftInput,
                context.RightInput,
                context,
                cancellationToken,
                compatibility.ShouldStripLeft))
        {
            using (DocumentPreparationResultAsync right =
                PrepareInput(
                    context.RightInput,
                    context.LeftInput,
                    context,
                    cancellationToken,
                    compatibility.ShouldStripRight))
            {
                // CombineLatest emits only once both sides have reported at least one update. The
                // subscription is disposed before the results, because it is declared inside the
                // innermost block.
                using var subscription =
                    left.StateUpdate.CombineLatest(right.StateUpdate)
                    .Subscribe(OnPreparationStateUpdate);

                cancellationToken.ThrowIfCancellationRequested();

                PreparationPasswordIncorrectException? leftPasswordException = null;
                PreparationPasswordIncorrectException? rightPasswordException = null;
                // These placeholders are returned only when neither await threw, since any
                // password exception is rethrown before the return.
                ICompareFile leftResult = null!;
                ICompareFile rightResult = null!;
                // Each side's password exception is caught separately so that the right side is
                // still awaited after a left failure, letting both wrong passwords surface
                // together.
                try
                {
                    leftResult = await left.GetResultFileAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (PreparationPasswordIncorrectException ex)
                {
                    leftPasswordException = ex;
                }

                try
                {
                    rightResult = await right.GetResultFileAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (PreparationPasswordIncorrectException ex)
                {
                    rightPasswordException = ex;
                }

                if (leftPasswordException is not null || rightPasswordException is not null)
                {
                    if (leftPasswordException is not null && rightPasswordException is not null)
                    {
                        // Left comes first, which sets the order in which the caller prompts.
                        throw new AggregateException([leftPasswordException, rightPasswordException]);
                    }

                    if (leftPasswordException is not null)
                        throw leftPasswordException;
                    throw rightPasswordException.AssertNotNull();
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Completing here tells Updates subscribers that preparation finished
                // successfully.
                _resultSubject.OnCompleted();

                return (leftResult.AssertNotNull(), rightResult.AssertNotNull());
            }
        }
    }

    /// <summary>
    /// Overall progress follows whichever side is furthest behind. For example, if left reports
    /// step value 3 and right reports step value 1 with status Started, step 1 is emitted. Nothing
    /// is emitted until both sides have a step, or when the lagging side's status is not Started.
    /// </summary>
    private void OnPreparationStateUpdate((PreparationProgressUpdate, PreparationProgressUpdate) u)
    {
        var step1 = u.Item1.PreparationStep?.Step;
        var step2 = u.Item2.PreparationStep?.Step;
        if (step1 == null || step2 == null)
        {
            return;
        }

        PreparationProgressUpdate min =
            new[] { u.Item1, u.Item2 }.ArgMin(p => (int)p.PreparationStep!.Step);

        if (min.StepStatus == PreparationStepStatus.Started)
        {
            _resultSubject.OnNext(min.PreparationStep!.Step);
        }
    }

    /// <summary>
    /// The paired file is passed along so the arguments can carry the other side's extension and
    /// routing decision.
    /// </summary>
    private DocumentPreparationResultAsync PrepareInput(
        IInputFile file,
        IInputFile pairedFile,
        ComparisonContext context,
        CancellationToken cancellationToken,
        bool shouldStripPdfLineNumbers = false)
    {
        var args = CreateDocumentPreparationArgs(
            file,
            pairedFile,
            context,
            cancellationToken,
            shouldStripPdfLineNumbers);

        return filePreparationService.Run(args);
    }

    private DocumentPreparationArgs CreateDocumentPreparationArgs(
        IInputFile file,
        IInputFile pairedFile,
        ComparisonContext context,
        CancellationToken cancellationToken,
        bool shouldStripPdfLineNumbers = false)
    {
        // Selection JSON is matched by reference to the left or right input. A file that is
        // neither gets no selection.
        string? selectionJson = null;
        if (ReferenceEquals(file, context.LeftInput) && context.LeftSelectionJson != null)
        {
            selectionJson = context.LeftSelectionJson;
        }
        else if (ReferenceEquals(file, context.RightInput) && context.RightSelectionJson != null)
        {
            selectionJson = context.RightSelectionJson;
        }

        SelectionMetadata? selection = null;
        if (selectionJson != null)
        {
            try
            {
                // Property names are matched case-insensitively. Malformed JSON becomes an
                // InvalidOperationException that keeps the JsonException as its inner exception.
                selection = JsonSerializer.Deserialize<SelectionMetadata>(selectionJson, SelectionMetadataSerializerOptions);
            }
            catch (JsonException ex)
            {
                throw new InvalidOperationException("Failed to parse selection metadata JSON: " + ex.Message, ex);
            }
        }

        // The password is read on each call, so a password added by a prompt is used on the next
        // retry. The compatibility flag, received as shouldStripPdfLineNumbers, goes to
        // StripPdfStructureTags, while StripPdfLineNumbers comes from settings.
        return new DocumentPreparationArgs(
            InputFile: file,
            ComparisonOutput: context.Settings.OutputType,
            ComparisonId: context.Settings.Id,
            CompareSelectorSessionId: context.Settings.CompareSelectorSessionId,
            Password: inputPasswordProvider.Get(file),
            OcrUiOption: context.Settings.OcrOption,
            OtherFileExtension: pairedFile.OriginalFileName.Extension,
            SelectionMetadata: selection,
            CancellationToken: cancellationToken,
            PreserveWordCommentsInPdfConversion: context.Settings.PreserveWordCommentsInPdfConversion,
            StripPdfLineNumbers: context.Settings.StripPdfLineNumbers,
            StripPdfStructureTags: shouldStripPdfLineNumbers,
            IsBackgroundJob: context.Settings.IsBackgroundJob,
            SkipDocxPdfRoundtrip: ShouldUseLayoutAgnosticRedline(file, pairedFile, context));
    }

    /// <summary>
    /// True only when this file is a .docx and the routing rule selects the layout-agnostic path
    /// for the output type and both extensions. A non-docx side never skips the round trip.
    /// </summary>
    private static bool ShouldUseLayoutAgnosticRedline(IInputFile file, IInputFile pairedFile, ComparisonContext context) =>
        file.OriginalFileName.Extension.IsDocx() &&
        LayoutAgnosticRedlineRouting.UsesLayoutAgnostic(
            context.Settings.OutputType,
            file.OriginalFileName.Extension,
            pairedFile.OriginalFileName.Extension);

    /// <summary>
    /// Subscribers to Updates are still attached when the subject is disposed, so the service must
    /// not be disposed while preparation is running.
    /// </summary>
    public void Dispose()
    {
        _resultSubject.Dispose();
    }
}
