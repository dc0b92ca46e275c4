using Lornetec.CompareRunner.PDFCompare;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.ExceptionHandling;
using Lornetec.Ioc;
using Lornetec.Office.Word;
using log4net;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Docx.Common;

namespace Lornetec.CompareRunner;

static class Program
{
	private static readonly ILog _logger = LogManager.GetLogger(typeof(Program));

	private static int _processId;


	/// <summary>
	/// Entry point. Three modes:
	/// <list type="bullet">
	///   <item><c>--orleans</c>: child silo.</item>
	///   <item><c>--orleans-primary</c>: primary silo.</item>
	///   <item>(no flag): legacy three-argument pipe mode, serving requests over a named pipe using Word interop. Windows-only.</item>
	/// </list>
	/// </summary>
	[SecurityCritical]
	[STAThread]
	private static void Main(string[] args)
	{
		_processId = Environment.ProcessId; // Set the process ID early so all the logs will have it after this, even if the enhanced..
												// ..exception handling doesn't trigger.
		log4net.GlobalContext.Properties["PID"] = _processId;

		try
		{
			// Only the first argument selects the mode; with neither flag, exactly three arguments
			// are expected: pipe id, Word instance policy name, conversion engine name.
			if (args.Length != 0 && args[0] == "--orleans")
			{
				SetupSurfacing();
				OrleansChildEntryPoint.Run(args);
				return;
			}
			if (args.Length != 0 && args[0] == "--orleans-primary")
			{
				SetupSurfacing();
				OrleansPrimaryEntryPoint.Run(args);
				return;
			}
			if (!OperatingSystem.IsWindows())
			{
				_logger.Error("Legacy pipe mode needs Word interop and is Windows-only; pass --orleans.");
				// Distinct from 99, which is only set for an unexpected exception.
				Environment.ExitCode = 20;
				return;
			}

			Assert.That(args.Length == 3, "CompareRunner did not receive the expected number of arguments");

			var pipeGuid = args[0];
			// Enum.Parse throws on an unknown name, which lands in the catch and gives exit code
			// 99.
			var wordInteropPolicy = new WordInteropPolicy { InstancePolicy = Enum.Parse<WordInteropInstancePolicy>(args[1]) };
			var docxToPdfConversionEngine = Enum.Parse<DocxToPdfConversionEngine>(args[2]);

			CreateIocContainer(wordInteropPolicy, docxToPdfConversionEngine);

			// Wired only after the container is built, so a failure while loading the module is
			// caught by the catch below rather than by these handlers.
			SetupSurfacing();

			RunnerWarmup.WarmupDependencies(IocContainer.Instance);

			_logger.Info($"Comparison runner PID {_processId} ready");
			IocContainer.Instance.Get<RequestReceiver>().ReceiveAndHandleLoop(pipeGuid);
		}
		catch (Exception ex)
		{

			// Due to an exception that wasn't handled properly by the code above, this process is now terminating un-expectedly.
			_logger.Error("Exception caught when running the CompareRunner. This exception will not be reported directly to the main process. " +
				 "The runner will exit.");
			_logger.Error(ex);
			Environment.ExitCode = 99;
		}
		finally
		{
			// Runs in every mode, including the early returns for the Orleans flags, the
			// non-Windows exit and a failed argument parse, so the container must tolerate Dispose
			// when nothing was loaded.
			IocContainer.Instance.Dispose();
			_logger.Debug($"Comparison runner PID {_processId} exiting with code {Environment.ExitCode}");
		}
	}


	private static void CreateIocContainer(WordInteropPolicy wordInteropPolicy, DocxToPdfConversionEngine docxToPdfConversionEngine)
	{
		var module = new CompareRunnerModule(wordInteropPolicy, docxToPdfConversionEngine);
		IocContainer.Instance.Load(module);
		IocContainer.Instance.Start();
	}


	/// <summary>Wire the shared process-level exception surfacing (pub/sub and AppDomain/TaskScheduler handlers) for every mode.</summary>
	private static void SetupSurfacing()
	{
		// Routes any exception that reaches the AppDomain handler into the shared pub/sub, so it
		// is logged through the HandlingRequested subscriber below; the process still terminates.
		AppDomain.CurrentDomain.UnhandledException += (a, args) =>
		{
			if (args is null)
				return;
			ExceptionsPubSub.Instance.RequestHandling((Exception) args.ExceptionObject);
		};

		TaskScheduler.UnobservedTaskException += (a, args) =>
		{
			if (args is null)
				return;
			// Transient Orleans task failures are only logged at debug level and are kept out of
			// the pub/sub, so they never show up as errors.
			if (OrleansTransientExceptions.TrySuppress(args))
			{
				_logger.Debug("Suppressed transient Orleans task exception", args.Exception);
				return;
			}
			ExceptionsPubSub.Instance.RequestHandling(args.Exception!);
		};

		ExceptionsPubSub.Instance.HandlingRequested += (s, e) => _logger.Error(e.Exception);
		ExceptionsPubSub.Instance.HandlingAccessViolationRequested += (s, e) => _logger.Error(e.Exception as AccessViolationException);
	}
}
