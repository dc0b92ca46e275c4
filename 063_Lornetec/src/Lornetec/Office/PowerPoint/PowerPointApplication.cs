using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using Lornetec.Docx.Common;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Tuples;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace Lornetec.Office.PowerPoint;

/// <summary>
/// A wrapper around a PowerPoint Application Interop object.
/// 
/// Management of this interop object has been simplified into this class so that it can be:
/// - used solely within a using statement
/// - ensure that each individual action is retried as a whole when PowerPoint fails.
/// </summary>
internal class PowerPointApplication : DisposableBase, IOfficeInteropConverter
{
	private static readonly ILog s_logger = LogManager.GetLogger(typeof(PowerPointApplication));

	#region Type and constant specific details: PowerPoint

	private static readonly string[] s_passwordlessFileExtensions = {};

	#endregion

	private enum ViewMode
	{
		NormalView,
		ProtectedView
	}

	public static PowerPointApplication Create(bool singleInstancePolicy)
	{
		// One retry after 500 ms if starting or attaching fails with an RPC-unavailable or
		// PowerPoint error.
		return SafetyUtils.RetryOnException(
			new[]
			{
				typeof(RpcServerUnavailableException),
				typeof(PowerPointException)
			}, 
			() => new PowerPointApplication(singleInstancePolicy), 1, 500);
	}

	private static Application? AttemptAcquisition(bool singleInstancePolicy)
	{
		Application? application = null;

		if(singleInstancePolicy)
		{
			s_logger.Info("Attempting to acquire an existing PowerPointApplication.");

			application = GetExistingInstance();

			if(application != null)
			{
				s_logger.Info("Found an existing PowerPointApplication.");
			}
		}

		// if we've come to the end of the graph of stuff without an instance, 
		// then we need to create a new instance.
		application ??= CreateNewInstance();

		return application;
	}

	/// <summary>
	/// Creates a new PowerPoint Application.
	/// </summary>
	/// <returns>An interop object wrapping the Application.</returns>
	private static Application? CreateNewInstance()
	{
		try
		{
			s_logger.Info("Creating new PowerPointApplication instance.");

			// A CLSID is used rather than a ProgID; alerts are turned off at once so no modal
			// dialog blocks automation.
			var application = (Application?) Activator.CreateInstance(Type.GetTypeFromCLSID(new("91493441-5A91-11CF-8700-00AA0060263B")));
			application!.DisplayAlerts = PpAlertLevel.ppAlertsNone;
			s_logger.Info("Powerpoint application version: " + application.Version);

			return application;
		}
		catch(COMException ex)
		{
			s_logger.Error("An error occurred trying to GetOrCreate a PowerPoint Application.", ex);
			throw new PowerPointException("Unable to start PowerPoint. Please check that PowerPoint is correctly installed.", ex);
		}
		catch(Exception ex)
		{
			ExceptionsPubSub.Instance.RequestHandling(ex);
			throw new PowerPointException("Unable to start PowerPoint. Please check that PowerPoint is correctly installed.",
					"Unknown error occurred. Error has been processed.");
		}
	}

	/// <summary>
	/// Gets any current instance of PowerPoint that the user may have launched themselves prior.
	/// </summary>
	/// <returns>An interop object wrapping the Application.</returns>
	private static Application? GetExistingInstance()
	{
		try
		{
			return (Application?) NativeMethods.GetActiveObject("Powerpoint.Application");
		}
		catch(COMException ex)
		{
			// This HRESULT means no running instance is registered, which is the normal case for a
			// new launch, so it returns null and a new instance gets created.
			if(ex.ErrorCode == -2147221021) return null;

			ExceptionsPubSub.Instance.RequestHandling(ex);
			throw new PowerPointException("Unable to access PowerPoint. Please check that PowerPoint is correctly installed.",
					"Unknown error occurred. Error has been processed.");

		}
		// Let's be a little defensive 
		catch(Exception ex)
		{
			ExceptionsPubSub.Instance.RequestHandling(ex);
			throw new PowerPointException("Unable to access PowerPoint. Please check that PowerPoint is correctly installed.",
					"Unknown error occurred. Error has been processed.");
		}
	}

	/// <summary>
	/// Opens a PowerPoint file.
	/// </summary>
	/// <param name="originalFilePath">Document</param>
	/// <param name="password">A password to decrypt the PowerPoint file.</param>
	/// <returns>A Presentation object.</returns>
	private Presentation OpenPresentation(string originalFilePath, string? password)
	{
		ThrowIfDisposed();

		s_logger.Debug("Attempting to open PowerPoint presentation.");

		Presentations presentations = _application!.Presentations;
		Assert.That(presentations != null, "Unable to open PowerPoint. " +
				"Please check that PowerPoint is correctly installed. Application.Presentations was null.");

		// Extensions in the passwordless list get an empty password. Otherwise an empty or null
		// password becomes a fixed dummy value, so an encrypted file fails as a wrong password
		// instead of leaving a prompt waiting.
		string realPassword = (PathExtensions.GetExtension(originalFilePath).IsAnyOf(s_passwordlessFileExtensions))
				? ""
				: string.IsNullOrEmpty(password)
						? "DuMMYpa5sW0rd"
						: password!;

		// Open read-only and without a window
		Presentation presentation = presentations.Open($"{originalFilePath}::{realPassword}::", MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
		Assert.That(presentation != null, "Unable to open the presentation in PowerPoint. Please check that the presentation isn't corrupted. Presentations.Open() gave a null result.");

		return presentation!;
	}

	/// <summary>
	/// Opens the original file and saves it without a password to the output location.
	/// </summary>
	/// <param name="originalFilePath">The original file (i.e. the one with encryption). This function will act upon this file only.</param>
	/// <param name="outputFilePath">The location to write the output file.</param>
	/// <param name="password">Password to access the original file.</param>
	/// <param name="cancellationToken"></param>
	public void Validate(string originalFilePath, string outputFilePath, string password, CancellationToken? cancellationToken = null)
	{
		cancellationToken?.ThrowIfCancellationRequested();

		RetriableProcessingCore(() => AuxiliaryWorkCore(originalFilePath, outputFilePath, password));
	}

	/// <summary>
	/// Performs the work of validating the file.
	/// </summary>
	/// <param name="originalFilePath">Document</param>
	/// <param name="outputFilePath">Output PPT</param>
	/// <param name="password">Password to access the original file.</param>
	private void AuxiliaryWorkCore(string originalFilePath, string outputFilePath, string password)
	{
		// Open the file.
		Presentation presentation = OpenPresentation(originalFilePath, password);
		try
		{
			// Remove password
			presentation!.Password = null;

			s_logger.Debug("Saving PowerPoint presentation.");

			// Save the file
			presentation.SaveAs(outputFilePath, 
					PpSaveAsFileType.ppSaveAsDefault,
					MsoTriState.msoTriStateMixed);
		}
		finally
		{
			ClosePresentation(presentation);
		}
	}

	/// <summary>
	/// Converts the original file into PDF.
	/// </summary>
	/// <param name="originalFilePath">Document</param>
	/// <param name="outputPdfFilePath">Output PDF</param>
	/// <param name="password">Password to access the original file</param>
	public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, string password = "")
	{
		RetriableProcessingCore(() => ConvertFileToPdf_Core(originalFilePath, outputPdfFilePath, password));
	}

	private void ConvertFileToPdf_Core(string originalFilePath, string outputPdfFilePath, string password)
	{
		Presentation presentation = OpenPresentation(originalFilePath, password);
		try
		{
			// The export progress window is hidden for as long as the export runs.
			using(new WindowHider("CMsoProgressBarWindow", null))
			{
				s_logger.Debug("Invoking ExportAsFixedFormat() ...");

				presentation.ExportAsFixedFormat(outputPdfFilePath,
						PpFixedFormatType.ppFixedFormatTypePDF,
						PpFixedFormatIntent.ppFixedFormatIntentScreen,
						MsoTriState.msoFalse,
						PpPrintHandoutOrder.ppPrintHandoutVerticalFirst,
						PpPrintOutputType.ppPrintOutputSlides,
						MsoTriState.msoFalse,
						null,
						PpPrintRangeType.ppPrintAll,
						"",
						false,
						true,
						true,
						false,
						false,
						Type.Missing);

				s_logger.Debug("Completed ExportAsFixedFormat() ...");
			}
		}
		finally
		{
			ClosePresentation(presentation);
		}
	}

	/// <typeparam name="THistoricalType">The type of value produced for each open presentation.</typeparam>
	private List<THistoricalType> ProcessPresentations<THistoricalType>(Func<Presentation, ViewMode, THistoricalType> func)
	{
		try
		{
			// Acquire a present instance of current presentations where exist.
			Presentations? presentations = _application!.Presentations;
			Assert.That(presentations != null, "Unable to access PowerPoint. Please check that PowerPoint is correctly installed. Application.Presentations was null.");

			ProtectedViewWindows? pWindows = _application!.ProtectedViewWindows;
			Assert.That(pWindows != null, "Unable to access PowerPoint. Please check that PowerPoint is correctly installed. Application.ProtectedViewWindows was null.");

			// Protected View presentations are not in Presentations, so they are listed
			// separately. In a sandboxed application every normal presentation is reported as
			// Protected View too.
			IEnumerable<Presentation> docs = presentations!.Cast<Presentation>().Distinct();
			IEnumerable<Presentation> protectedViewDocs = pWindows!.Cast<ProtectedViewWindow>().Distinct().Select(protectedViewWindow => protectedViewWindow.Presentation);

			var modeForAllDocs = _application.IsSandboxed ? ViewMode.ProtectedView : ViewMode.NormalView;

			var historicalTypes = new List<THistoricalType>();
			foreach(var doc in docs.Select(presentation => NotNullTuple.Create(presentation, modeForAllDocs))
					.Concat(protectedViewDocs.Select(presentation => NotNullTuple.Create(presentation, ViewMode.ProtectedView))))
			{
				historicalTypes.Add(func(doc.Item1!, doc.Item2));
			}

			return historicalTypes;
		}
		catch(InvalidCastException ex)
		{
			ExceptionsPubSub.Instance.RequestHandling(ex);

			throw new PowerPointException("Unable to access a PowerPoint presentation.",
					"Encountered InvalidCastException - this shouldn't happen.");
		}
		catch(COMException ex)
		{
			s_logger.Error("An error occurred trying to get open PowerPoint presentations.", ex);
			throw new PowerPointException("Unable to get open PowerPoint presentations.", ex);
		}
	}

	private IEnumerable<PowerPointPresentation> GetOpenPresentations()
	{
		// The process that owns the foreground window; a presentation is marked current only if
		// its window belongs to that process.
		NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), out var thisProcessId);

		Presentation? currentWindowsPresentation = null;
		if(!_application!.IsSandboxed)
		{
			// The protected-view check runs second, so its presentation wins when both windows
			// match.
			try // Receiving a COM Exception is possible if:
				// - no window is open
				// -  the focus is on an "auxiliary" PowerPoint window which is not a presentation
			{
				var v = _application!.ActiveWindow;

				if(v != null)
				{
					NativeMethods.GetWindowThreadProcessId(v.HWND, out var otherPid);

					if(otherPid == thisProcessId) currentWindowsPresentation = v.Presentation;
				}
			}
			catch(COMException)
			{
			}

			try
			{
				var v = _application!.ActiveProtectedViewWindow;

				if(v != null)
				{
					NativeMethods.GetWindowThreadProcessId(v.HWND, out var otherPid);

					if(otherPid == thisProcessId) currentWindowsPresentation = v.Presentation;
				}
			}
			catch(COMException)
			{
			}
		}
		else
		{
			try
			{
				var documentWindow = _application.ActiveWindow;

				if(documentWindow != null)
				{
					NativeMethods.GetWindowThreadProcessId(documentWindow.HWND, out var otherPid);

					// Sandboxed windows run in a child process, so the parent process id is
					// compared instead.
					var findParentProcessId = Utils.GetParentProcessId(otherPid);

					if(findParentProcessId == thisProcessId)
					{
						currentWindowsPresentation = documentWindow.Presentation;
					}
				}
			}
			catch(COMException)
			{
			}
			catch(ArgumentException)
			{
			}
		}

		return ProcessPresentations((presentation, viewMode) =>
		{
			return new PowerPointPresentation(
					presentation.FullName,
					presentation.Name,
					viewMode == ViewMode.ProtectedView,
					presentation.ReadOnly == MsoTriState.msoTrue,
					(ReferenceEquals(presentation, currentWindowsPresentation)),
					presentation.Saved == MsoTriState.msoTrue,
					presentation.Slides.Count,
					_application!.Version);
		});
	}

	/// <summary>
	/// Starts the PowerPoint comparison between the two given files.
	/// </summary>
	/// <param name="olderFilePath"></param>
	/// <param name="newerFilePath"></param>
	public void LaunchComparison(string olderFilePath, string newerFilePath)
	{
		RetriableProcessingCore(() => CompareFilesInPowerPoint(olderFilePath, newerFilePath));
	}

	private void CompareFilesInPowerPoint(string olderFilePath, string newerFilePath)
	{
		Presentations presentations = _application!.Presentations;
		Assert.That(presentations != null, "Unable to open PowerPoint. " +
				"Please check that PowerPoint is correctly installed. Application.Presentations was null.");

		// The older file is opened editable and with a window, because Merge edits it and the user
		// views the result.
		Presentation presentation = presentations!.Open(
				olderFilePath,
				MsoTriState.msoFalse,
				MsoTriState.msoFalse,
				MsoTriState.msoTrue);
		Assert.That(presentation != null, "Unable to open the older presentation in PowerPoint. " +
				"Please check that the presentation isn't corrupted. Presentations.Open() gave a null result.");

		try
		{
			presentation!.Merge(newerFilePath);
		}
		catch(COMException)
		{
			// Close the presentation so it isn't left open after a failed merge.
			ClosePresentation(presentation);
			throw;
		}

		// Show PowerPoint so the user can see the result of the comparison.
		_application.Visible = MsoTriState.msoTrue;
		_application.WindowState = global::Microsoft.Office.Interop.PowerPoint.PpWindowState.ppWindowMaximized;
	}

	private static void ClosePresentation(Presentation? presentation)
	{
		try
		{
			s_logger.Debug("Closing PowerPoint presentation.");

			presentation?.Close();
		}
		catch(Exception ex)
		{
			s_logger.Warn("Unable to close PowerPoint document.", ex);
		}
	}

	private readonly bool _singleInstancePolicy;
	private Application? _application;

	private PowerPointApplication(bool singleInstancePolicy)
	{
		_singleInstancePolicy = singleInstancePolicy;
		_application = AttemptAcquisition(singleInstancePolicy);
	}

	private void RetriableProcessingCore(Action func)
	{
		// Before a retry the current instance is disposed and a fresh one is acquired under the
		// same single-instance policy. A wrong password is retried once as well.
		SafetyUtils.RetryOnException(new[]
			{
				typeof(RpcServerUnavailableException),
				typeof(PowerPointException),
				typeof(PowerPointIncorrectPasswordException),
			}, () =>
				{
					TranslateComExceptions(func);

					return true;
				}, 1, 500,
				// Dispose of the application and acquire a fresh one before retrying.
				() =>
				{
					PerformDispose(true);

					_application = AttemptAcquisition(_singleInstancePolicy);
				}
		);
	}

	private void TranslateComExceptions(Action func)
	{
		try
		{
			// Alerts are suppressed for the action and the user's setting is restored afterwards;
			// this matters when an existing instance was attached.
			PpAlertLevel original = _application!.DisplayAlerts;
			if(original != PpAlertLevel.ppAlertsNone)
			{
				_application.DisplayAlerts = PpAlertLevel.ppAlertsNone;
			}

			try
			{
				func();
			}
			finally
			{
				if(original != PpAlertLevel.ppAlertsNone)
				{
					_application.DisplayAlerts = original;
				}
			}
		}
		catch(COMException ex)
		{
			s_logger.Warn("Unable to open the document in PowerPoint.", ex);

			switch(ex.ErrorCode)
			{
				case unchecked((int) 0x80010108): // RPC_E_DISCONNECTED
				case unchecked((int) 0x800706BA): // RPC_S_SERVER_UNAVAILABLE
				case unchecked((int) 0x800706BE): // RPC_S_CALL_FAILED
					throw new RpcServerUnavailableException(ex);

				// 0x800A17AA is reported as a file-permission error.
				case unchecked((int) 0x800A17AA):
					throw new PowerPointException("PowerPoint cannot complete operation due to a file permission error.", ex);

				case unchecked((int) 0x80004005): // E_FAIL
				case unchecked((int) 0x800A1066):
					// E_FAIL or 0x800A1066 counts as a wrong password unless the message is the
					// generic E_FAIL text; in that case it falls through to a general processing
					// error.
					if(!(new[]
							{
								"Error HRESULT E_FAIL has been returned from a call to a COM component",
							}.Any(ex.Message.Contains)))
					{
						throw new PowerPointIncorrectPasswordException(ex);
					}
					break;
			}

			const string message = "Error processing a document";
			s_logger.Error(message, ex);
			throw new PowerPointException(message, ex);
		}
	}

	protected override void PerformDispose(bool disposing)
	{
		// Only explicit disposal touches COM; a finalizer run does nothing.
		if(disposing == false) return;

		try
		{
			// If the user opens a presentation and then closes it while we're doing our work
			// we don't want to quit out of PowerPoint because they still need that.
			if(_application!.Visible == MsoTriState.msoTrue) return;

			Presentations openPresentations = _application.Presentations;
			// Quit is skipped while any presentation is open, whoever opened it. Failures are only
			// logged and reported, so disposal never throws.
			if(openPresentations != null && openPresentations.Count != 0) return;

			s_logger.Debug("Quitting PowerPoint application.");
			_application.Quit();
		}
		catch(Exception ex)
		{
			s_logger.Debug("Failed to quit PowerPoint application.", ex);
			ExceptionsPubSub.Instance.RequestHandling(ex);
		}
	}
}
