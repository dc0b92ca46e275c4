/*
 * Drives one document slot of the compare selector. Whenever the input file or comparison output
 * changes, it starts a preparation run, cancels the previous one, and turns the run's state
 * updates into bindable error, password and protection properties. Three fields track the current
 * run (the subscription, the cancellation source and the run result), and TriggerFileLoad swaps
 * them together while DisposeInFlightRun tears them down. The session messenger links slots: a
 * submitted password is broadcast so slots holding an equal file clear their errors, and an output
 * change message reloads the file. An optional interactive sign-in controller feeds its in-flight
 * flag into whether sign-in can be cancelled.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Identity;
using JetBrains.Annotations;

namespace Lornetec.CompareTool.CompareSelector
{
	public sealed class DocumentPreparationSlotController : ObservableRecipient, IDisposable
	{
		private readonly IDocumentPreparationRunner preparationRunner;

		private readonly InputPasswordProvider passwordProvider;

		private readonly ICompareSelectorSessionMessenger messenger;

		private readonly Func<IInputFile> inputFileProvider;

		private readonly Func<ComparisonOutput> compareTypeProvider;

		private readonly CompareSelectorSessionId sessionId;

		private readonly Func<OcrUiOption> ocrOptionProvider;

		private readonly IDesktopSettingsProvider desktopSettingsProvider;

		[CanBeNull]
		private readonly Action<FileLoadedResult> fileLoadedResultAsync;

		[CanBeNull]
		private readonly Action<ValidatedFileWithMetadata> validatedFileWithMetadataResultAsync;

		[CanBeNull]
		private readonly IInteractiveSignInController mipSignIn;

		/// <summary>
		/// Subscription to the current run's StateUpdate; disposing it stops that run from changing
		/// any property here.
		/// </summary>
		private IDisposable runDisposables;

		/// <summary>
		/// Cancels the current run; it is replaced on each TriggerFileLoad that passes validation
		/// and is set to null by DisposeInFlightRun.
		/// </summary>
		private CancellationTokenSource disposalCts;

		private DocumentPreparationResultAsync runResultAsync;

		private string documentError = string.Empty;

		private string documentPassword = string.Empty;

		private bool documentAllowsPasswordEntry;

		private bool documentIsProtected;

		private string documentProtectionMessage = string.Empty;

		private string documentProtectionTooltip = string.Empty;

		/// <summary>
		/// True while decryption sign-in is in progress; it keeps DocumentProtectionBlocksCompare
		/// false and, together with mipSignInInFlight, enables cancelling sign-in.
		/// </summary>
		private bool protectionAffordanceTransient;

		private bool mipSignInInFlight;

		private bool documentCanCancelSignIn;

		private bool documentCanSignInWithDifferentAccount;

		/// <summary>
		/// Holds the last non-cancel preparation error when it was a MipPreparationError, otherwise
		/// null; DocumentProtectionBlocksCompare reads it.
		/// </summary>
		private MipPreparationError currentPreparationError;

		public DocumentPreparationSlotController(IDocumentPreparationRunner preparationRunner,
			InputPasswordProvider inputPasswordProvider, ICompareSelectorSessionMessenger sessionMessenger,
			Func<IInputFile> inputFileProvider, Func<ComparisonOutput> compareTypeProvider,
			Func<CompareSelectorSessionId> sessionIdProvider,
			Func<OcrUiOption> ocrOptionProvider,
			IDesktopSettingsProvider desktopSettingsProvider,
			Action<FileLoadedResult> fileLoadedHandler = null,
			Action<ValidatedFileWithMetadata> validatedFileWithMetadataHandler = null,
			IInteractiveSignInController mipSignIn = null)
		{
			this.preparationRunner = preparationRunner;
			passwordProvider = inputPasswordProvider;
			messenger = sessionMessenger;
			this.inputFileProvider = inputFileProvider;
			this.compareTypeProvider = compareTypeProvider;
			// The session id is read once here, so every run of this slot uses the session current
			// at construction.
			sessionId = sessionIdProvider();
			this.ocrOptionProvider = ocrOptionProvider;
			this.desktopSettingsProvider = desktopSettingsProvider;
			fileLoadedResultAsync = fileLoadedHandler;
			validatedFileWithMetadataResultAsync = validatedFileWithMetadataHandler;
			this.mipSignIn = mipSignIn;

			// Signing in with a different account simply reruns preparation for the current file.
			SignInWithDifferentAccountCmd = new RelayCommand(TriggerFileLoad);
			ForwardPasswordCmd = new RelayCommand(OnForwardPassword);
			CancelDocumentSignInCmd = new RelayCommand(OnCancelDocumentSignIn);

			if (this.mipSignIn != null)
			{
				this.mipSignIn.InteractiveInFlightChanged += OnInteractiveInFlightChanged;
			}

			// A password submitted for an equal file by any sender clears this slot's password
			// error and prompt; see OnPasswordProvided.
			messenger.Register<DocumentPreparationSlotController, NewPasswordProvidedMessage>(this,
				(recipient, message) => recipient.OnPasswordProvided(message));

			// Any change of comparison output reloads, because both validation and the preparation
			// arguments depend on it.
			messenger.Register<DocumentPreparationSlotController,
				Messages.CompareSelectorOutputChangedMessage>(this,
				(recipient, _) => recipient.TriggerFileLoad());
		}

		public string DocumentErrorMessage
		{
			get => documentError;
			set
			{
				// SetProperty returns false when the value is unchanged, so the dependent
				// notifications fire only on a real change.
				if (!SetProperty(ref documentError, value)) return;

				OnPropertyChanged(nameof(DocumentHasErrorMessage));
				OnPropertyChanged(nameof(IsReadyForCompare));
			}
		}

		public bool DocumentHasErrorMessage => !string.IsNullOrWhiteSpace(DocumentErrorMessage);

		public bool DocumentAcceptsPasswordEntry
		{
			get => documentAllowsPasswordEntry;
			set
			{
				if (!SetProperty(ref documentAllowsPasswordEntry, value)) return;

				OnPropertyChanged(nameof(IsReadyForCompare));
			}
		}

		public string DocumentPassword
		{
			get => documentPassword;
			set => SetProperty(ref documentPassword, value);
		}

		/// <summary>
		/// With no file selected the slot never blocks comparison; otherwise it blocks while a
		/// password is awaited or any non-blank error text is set.
		/// </summary>
		public bool IsReadyForCompare => inputFileProvider() == null ||
		                                 (!DocumentAcceptsPasswordEntry && !DocumentHasErrorMessage);

		/// <summary>
		/// Example: a MipWrongTenantError with its message shown blocks; a MipAuthRequiredError, a
		/// transient error, or any error raised while the transient sign-in state is on does not.
		/// Non-MIP errors leave currentPreparationError null, so they never block here.
		/// </summary>
		public bool DocumentProtectionBlocksCompare =>
			DocumentHasErrorMessage && !protectionAffordanceTransient &&
			currentPreparationError is not (null or MipAuthRequiredError or MipTransientError);

		public bool DocumentIsProtected
		{
			get => documentIsProtected;
			private set => SetProperty(ref documentIsProtected, value);
		}

		public string DocumentProtectionMessage
		{
			get => documentProtectionMessage;
			private set => SetProperty(ref documentProtectionMessage, value);
		}

		public string DocumentProtectionTooltip
		{
			get => documentProtectionTooltip;
			private set => SetProperty(ref documentProtectionTooltip, value);
		}

		public bool DocumentCanCancelSignIn
		{
			get => documentCanCancelSignIn;
			private set => SetProperty(ref documentCanCancelSignIn, value);
		}

		public bool DocumentCanSignInWithDifferentAccount
		{
			get => documentCanSignInWithDifferentAccount;
			private set => SetProperty(ref documentCanSignInWithDifferentAccount, value);
		}

		public IRelayCommand SignInWithDifferentAccountCmd { get; }

		public IRelayCommand ForwardPasswordCmd { get; }

		public IRelayCommand CancelDocumentSignInCmd { get; }

		/// <summary>
		/// Resets everything tied to the previous file before loading the new one. DocumentPassword
		/// is cleared, but passwords already stored in passwordProvider are kept.
		/// </summary>
		public void OnInputFileChanged()
		{
			runDisposables?.Dispose();
			runDisposables = null;

			DocumentErrorMessage = string.Empty;
			DocumentAcceptsPasswordEntry = false;
			DocumentPassword = string.Empty;

			ClearProtectionAffordance();

			// IsReadyForCompare also depends on the file provider, which raises nothing itself, so
			// it is raised even if the setters above changed nothing.
			OnPropertyChanged(nameof(IsReadyForCompare));

			TriggerFileLoad();
		}

		/// <summary>
		/// Stores the password against the file, notifies other slots, then reruns preparation,
		/// which reads the password back from passwordProvider.
		/// </summary>
		public void SubmitEnteredPassword(string password)
		{
			var inputFile = this.inputFileProvider();
			if (inputFile == null) return;

			passwordProvider.Add(inputFile, password);

			messenger.Send(new NewPasswordProvidedMessage(inputFile));

			TriggerFileLoad();
		}

		public void TriggerFileLoad()
		{
			// Cleared first so the option reappears only if this run reports a wrong-tenant error.
			DocumentCanSignInWithDifferentAccount = false;

			var currentInputFile = this.inputFileProvider();
			var comparisonOutput = compareTypeProvider();

			// When there is no file or validation of its extension against the output fails, any
			// running preparation is cancelled and no new one starts; error and protection
			// properties are left as they are.
			if (currentInputFile == null ||
			    ComparisonInputValidation.ComparisonInputValidator.ValidateUserSelection(
				    currentInputFile.GetExtension(), default, comparisonOutput, false)
			    is ComparisonInputValidation.InputValidationFailure)
			{
				DisposeInFlightRun();
				return;
			}

			// Stop listening to the old run first so its late updates cannot overwrite state meant
			// for the new run.
			runDisposables?.Dispose();
			runDisposables = null;

			// The previous source and run are cancelled only after the new run has been started.
			var previousCancellation = disposalCts;
			var previousRun = runResultAsync;

			disposalCts = new CancellationTokenSource();

			// Null when no password is stored for this file; that value later decides whether a
			// ValidatedFile closes password entry.
			var password = passwordProvider.Get(currentInputFile);

			runResultAsync = preparationRunner.Run(new DocumentPreparationArgs(
				currentInputFile,
				comparisonOutput,
				null,
				sessionId,
				password,
				ocrOptionProvider(),
				null,
				null,
				disposalCts.Token,
				desktopSettingsProvider.PreserveWordCommentsInPdfConversion));

			CancelAndDispose(previousCancellation, previousRun);

			var subscription = new SingleAssignmentDisposable();
			this.runDisposables = subscription;

			subscription.Disposable = runResultAsync.StateUpdate.Subscribe(update =>
			{
				// Drops updates that arrive after this subscription has been replaced or disposed.
				if (subscription.IsDisposed) return;

				// A notice carries only protection status and ends the handling of this update.
				if (update.Notice is { } notice)
				{
					HandlePreparationNotice(notice);
					return;
				}

				if (update.PreparationResult is MipDecryptedResult decrypted)
				{
					ApplyDecryptedAffordance(decrypted);
				}
				else if (update is { StepStatus: PreparationStepStatus.Skipped, PreparationStep.Step: PreparationStep.MipDecrypt })
				{
					ClearProtectionAffordance();
				}
				else if (update is
				         {
					         StepStatus: PreparationStepStatus.Failed, PreparationStep.Step: PreparationStep.MipDecrypt
				         })
				{
					ClearMipTransientAffordance();
				}

				if (update.PreparationResult is FileLoadedResult fileLoadedResult)
				{
					fileLoadedResultAsync?.Invoke(fileLoadedResult);
				}

				// An InvalidPasswordError with no stored password only opens password entry; a
				// stored non-blank password that still fails also shows the wrong-password text.
				if (update.PreparationResult is InvalidPasswordError)
				{
					if (!string.IsNullOrWhiteSpace(passwordProvider.Get(currentInputFile)))
					{
						DocumentErrorMessage = Culture.Messages.Error_WrongPassword;
					}

					DocumentAcceptsPasswordEntry = true;
				}
				else if (update.PreparationResult is WordUnavailableError wordUnavailableError)
				{
					DocumentErrorMessage = wordUnavailableError.Message;
				}
				else if (update.PreparationResult is MipPreparationError mipError)
				{
					DocumentErrorMessage = MipErrorText.For(mipError);
					// A wrong-tenant error also offers signing in with a different account, which
					// the next TriggerFileLoad clears again.
					if (mipError is MipWrongTenantError)
					{
						DocumentCanSignInWithDifferentAccount = true;
					}
				}
				else if (update.PreparationResult is PreparationError preparationError &&
				         preparationError is not PreparationCancelledError)
				{
					DocumentErrorMessage = Culture.Messages.Error_FileProcessing;
				}

				// Any non-cancel error replaces currentPreparationError; non-MIP errors set it to
				// null, so only a latest MIP error is remembered.
				if (update.PreparationResult is PreparationError preparationResult &&
				    preparationResult is not PreparationCancelledError)
				{
					currentPreparationError = update.PreparationResult as MipPreparationError;
				}

				if (update.PreparationResult is ValidatedFile)
				{
					// Password entry closes only when this run used a stored password.
					if (DocumentAcceptsPasswordEntry && password != null)
					{
						DocumentAcceptsPasswordEntry = false;
					}

					DocumentErrorMessage = string.Empty;
					currentPreparationError = null;
				}

				if (update.PreparationResult is ValidatedFileWithMetadata validatedFileWithMetadata)
				{
					validatedFileWithMetadataResultAsync?.Invoke(validatedFileWithMetadata);
				}
			});
		}

		private void HandlePreparationNotice(PreparationNotice notice)
		{
			// Case order matters: MipDecryptInFlight with InFlight true is matched first, so the
			// general MipDecryptInFlight case handles InFlight false by clearing only the
			// signing-in message while keeping the protected flag and tooltip.
			switch (notice)
			{
				case MipProtectedFileDetected:
				{
					DocumentIsProtected = true;
					DocumentProtectionTooltip = Culture.CompareSelector.MipProtectedFile;
					break;
				}
				case MipDecryptInFlight { InFlight: true }:
				{
					DocumentIsProtected = true;
					// Keeps a tooltip already set, such as the decrypted-as text, and fills in the
					// generic one only when none is set.
					if (DocumentProtectionTooltip.Length == 0)
					{
						DocumentProtectionTooltip = Culture.CompareSelector.MipProtectedFile;
					}

					protectionAffordanceTransient = true;
					DocumentProtectionMessage = Culture.CompareSelector.MipProtectedSigningIn;
					RecomputeInFlightGated();
					break;
				}
				case MipDecryptInFlight:
				{
					ClearMipTransientAffordance();
					break;
				}
			}
		}

		private void ClearMipTransientAffordance()
		{
			protectionAffordanceTransient = false;
			DocumentProtectionMessage = string.Empty;
			RecomputeInFlightGated();
		}

		private void ApplyDecryptedAffordance(MipDecryptedResult decrypted)
		{
			DocumentIsProtected = true;
			DocumentProtectionMessage = string.Empty;
			// Example: a blank DecryptedAs gives the plain protected-file tooltip; a non-blank
			// value is formatted into the decrypted-as tooltip using the current culture.
			DocumentProtectionTooltip = string.IsNullOrWhiteSpace(decrypted.DecryptedAs)
				? Culture.CompareSelector.MipProtectedFile
				: string.Format(System.Globalization.CultureInfo.CurrentCulture,
					Culture.CompareSelector.MipProtectedDecryptedAs_Format, decrypted.DecryptedAs);
			protectionAffordanceTransient = false;
			RecomputeInFlightGated();
		}

		/// <summary>
		/// Resets all protection state, including the remembered MIP error, so
		/// DocumentProtectionBlocksCompare becomes false.
		/// </summary>
		private void ClearProtectionAffordance()
		{
			DocumentIsProtected = false;
			DocumentProtectionMessage = string.Empty;
			DocumentProtectionTooltip = string.Empty;
			DocumentCanSignInWithDifferentAccount = false;
			protectionAffordanceTransient = false;
			currentPreparationError = null;
			RecomputeInFlightGated();
		}

		private void OnInteractiveInFlightChanged(bool inFlight)
		{
			mipSignInInFlight = inFlight;
			RecomputeInFlightGated();
		}

		/// <summary>
		/// Cancel is offered only while the sign-in controller reports in flight and this slot is
		/// in its transient signing-in state; it is recomputed after every change to either flag.
		/// </summary>
		private void RecomputeInFlightGated()
		{
			DocumentCanCancelSignIn = mipSignInInFlight && protectionAffordanceTransient;
		}

		private void OnPasswordProvided(NewPasswordProvidedMessage message)
		{
			var currentInputFile = this.inputFileProvider();
			// Only slots whose current file equals the message's file react; the others ignore it.
			if (currentInputFile is null || !message.InputFile.Equals(currentInputFile))
			{
				return;
			}

			DocumentErrorMessage = string.Empty;
			DocumentAcceptsPasswordEntry = false;
		}

		public void Dispose()
		{
			// Cancels any run, detaches from the sign-in controller and unregisters every
			// messenger handler, so the controller stops reacting once disposed.
			DisposeInFlightRun();

			if (mipSignIn != null)
			{
				mipSignIn.InteractiveInFlightChanged -= OnInteractiveInFlightChanged;
			}

			messenger.UnregisterAll(this);
		}

		private void DisposeInFlightRun()
		{
			runDisposables?.Dispose();
			runDisposables = null;

			CancelAndDispose(disposalCts, runResultAsync);
			disposalCts = null;
			runResultAsync = null;
		}

		private static void CancelAndDispose(CancellationTokenSource cancellationTokenSource,
			DocumentPreparationResultAsync documentPreparationResultAsync)
		{
			// Cancel can throw ObjectDisposedException on an already disposed source; that is
			// ignored and Dispose is still called. Either argument may be null.
			if (cancellationTokenSource != null)
			{
				try
				{
					cancellationTokenSource.Cancel();
				}
				catch (ObjectDisposedException)
				{
				}

				cancellationTokenSource.Dispose();
			}

			documentPreparationResultAsync?.Dispose();
		}

		/// <summary>
		/// Submits whatever is bound to DocumentPassword, which may be an empty string.
		/// </summary>
		private void OnForwardPassword() => SubmitEnteredPassword(DocumentPassword);

		/// <summary>
		/// Does nothing when no sign-in controller was supplied.
		/// </summary>
		private void OnCancelDocumentSignIn() => mipSignIn?.CancelInteractive();
	}
}
