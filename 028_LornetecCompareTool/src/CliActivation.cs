/*
 * Runs license activation from the command line without the UI and turns the outcome into a
 * process exit code. Run performs only the minimal startup steps, then activates the key
 * synchronously. Failures are written to the parent console's standard error as an error_code line
 * followed by a message, where ErrorToken picks the token and MapExitCode the exit code for the
 * same ActivationErrorType. Any exception during setup or activation becomes ExitOther with the
 * UNEXPECTED token.
 */
extern alias activation;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Ioc;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using activation::Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Licensing.Validation;

namespace Lornetec.CompareTool
{
    internal static class CliActivation
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Exit codes reported to the calling process.
        public const int ExitSuccess = 0;
        /// <summary>
        /// The calling process sees these numbers, so changing a value changes what callers get
        /// back.
        /// </summary>
        public const int ExitInvalidArgs = 1;
        public const int ExitNotFound = 2;
        public const int ExitProductMismatch = 3;
        public const int ExitExpired = 4;
        public const int ExitTooMany = 5;
        public const int ExitCouldNotConnect = 6;
        public const int ExitOther = 7;

        // Returned when another instance of the application is already running.
        public const int ExitAnotherInstanceRunning = 8;

        // Emit the ANOTHER_INSTANCE_RUNNING error_code so the caller can map the exit to a friendly message.
        public static int RunWhenAnotherInstanceRunning()
        {
            // The message follows the error_code line on the parent console's stderr.
            Emit("ANOTHER_INSTANCE_RUNNING", "ElraVan is already running; close it before activating from the command line.");
            return ExitAnotherInstanceRunning;
        }

        // Run a license activation and report failures on the parent console's stderr.
        public static int Run(string licenseKey)
        {
            try
            {
                // Only these four steps run before activation; the container is built with no
                // splash.
                StartupStep.Run(nameof(Bootstrapper.SetupProductInfo), Bootstrapper.SetupProductInfo, fatal: true);
                StartupStep.Run(nameof(Bootstrapper.SetupAssemblyResolver), Bootstrapper.SetupAssemblyResolver, fatal: true);
                StartupStep.Run(nameof(Bootstrapper.SetupContainer), () => Bootstrapper.SetupContainer(null), fatal: true);
                StartupStep.Run(nameof(Bootstrapper.SetupExceptionHandling), Bootstrapper.SetupExceptionHandling, fatal: true);

                var activator = IocContainer.Instance.Get<ILicenseActivator>();
                // GetAwaiter().GetResult() blocks on the async call and rethrows the original
                // exception rather than an AggregateException, and that exception lands in the
                // catch below.
                var response = activator.Activate(licenseKey, ProductKeyOrigin.Manual).GetAwaiter().GetResult();

                // A null response is treated like a crash: UNEXPECTED token and ExitOther.
                if (response == null)
                {
                    Emit("UNEXPECTED", "Activation failed.");
                    Log.Error("CLI activation failed: no response from the license validator.");
                    return ExitOther;
                }

                if (response.IsSuccess)
                {
                    // On success nothing is written to stderr; the offline validation snapshot
                    // only supplies the product name for the log.
                    var snapshot = IocContainer.Instance.Get<IOfflineLicenseValidator>().Validate();
                    Log.InfoFormat("CLI activation succeeded for product '{0}'.", snapshot.Product);
                    return ExitSuccess;
                }

                // For example, an Expired error gives exit code 4 and the token EXPIRED.
                var exitCode = MapExitCode(response);
                Emit(ErrorToken(response), response.FriendlyErrorMessage);
                Log.ErrorFormat("CLI activation failed: {0} (exit {1}).", response.FriendlyErrorMessage, exitCode);
                return exitCode;
            }
            catch (Exception e)
            {
                Log.Fatal("CLI activation crashed.", e);
                // The exception message is appended to the text the caller sees.
                Emit("UNEXPECTED", "Activation failed: " + e.Message);
                return ExitOther;
            }
        }

        internal static int MapExitCode(ActivationResponse response)
        {
            // Error types not listed fall to ExitOther; this switch and ErrorToken list the same
            // cases, so every code has a matching token.
            switch (response.ErrorType)
            {
                case ActivationErrorType.NotFound:             return ExitNotFound;
                case ActivationErrorType.ProductMismatch:      return ExitProductMismatch;
                case ActivationErrorType.Expired:              return ExitExpired;
                case ActivationErrorType.TooMany:              return ExitTooMany;
                case ActivationErrorType.CouldNotConnect:      return ExitCouldNotConnect;
                default:                                       return ExitOther;
            }
        }

        internal static string ErrorToken(ActivationResponse response)
        {
            // Unlisted error types map to OTHER, mirroring ExitOther above.
            switch (response.ErrorType)
            {
                case ActivationErrorType.NotFound:             return "NOT_FOUND";
                case ActivationErrorType.ProductMismatch:      return "PRODUCT_MISMATCH";
                case ActivationErrorType.Expired:              return "EXPIRED";
                case ActivationErrorType.TooMany:              return "TOO_MANY";
                case ActivationErrorType.CouldNotConnect:      return "COULD_NOT_CONNECT";
                default:                                       return "OTHER";
            }
        }

        private static void Emit(string code, string message)
        {
            // An IOException while writing is swallowed, so reporting can never change the exit
            // code the caller returns.
            try
            {
                // -1 asks Windows to attach to the parent process's console, so stderr reaches the
                // terminal that launched the process; the return value is ignored.
                AttachConsole(-1);
                Console.Error.WriteLine("error_code: " + code);
                Console.Error.WriteLine(message);
                Console.Error.Flush();
            }
            catch (IOException) { }
        }

        /// <summary>
        /// Win32 AttachConsole, where -1 is ATTACH_PARENT_PROCESS.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);
    }
}
