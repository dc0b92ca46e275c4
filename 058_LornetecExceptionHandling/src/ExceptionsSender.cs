/*
 * Packages one exception into a zip holding exception.txt, with the exception text, and
 * system.txt, with extra key-value lines followed by system information. It then uploads the zip
 * bytes through ILogFilesSender and logs the returned log number. Each zip is written in its own
 * new GUID-named folder under the temp directory, and that file and folder are deleted after the
 * upload attempt. A LicenseValidationException from the upload is logged as a warning; other
 * failures reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using ICSharpCode.SharpZipLib.Zip;
using log4net;

namespace Lornetec.ExceptionHandling
{
    public class ExceptionsSender
    {
        private readonly ISystemInfoProvider _systemInfoProvider;
        private readonly ILogFilesSender _logFilesSender;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExceptionsSender));

        /// <summary>
        /// Parent of the per-call folders; it is never removed itself.
        /// </summary>
        private static readonly string ExceptionFolderPath = Path.Combine(Path.GetTempPath(), "lornetec-exception-sender");

        public ExceptionsSender(ISystemInfoProvider systemInfoProvider, ILogFilesSender logFilesSender)
        {
            _systemInfoProvider = systemInfoProvider;
            _logFilesSender = logFilesSender;
        }

        internal void SendException(Exception exception, LogLevel? logLevel = LogLevel.Error)
        {
            // Treated as a major-severity report with no extra entries; a null level becomes
            // Error.
            SendException(exception, false, logLevel ?? LogLevel.Error);
        }

        internal void SendException(Exception exception, bool minorSeverity, LogLevel logLevel, Dictionary<string, string> extra = null)
        {
            var zipFileName = GetPathInExceptionFolder("exception.zip");
            var zipFile = ZipFile.Create(zipFileName);

            zipFile.BeginUpdate();
            zipFile.Add(new StringDataSource(ToStringObfuscate(exception)), "exception.txt");
            zipFile.Add(
                new StringDataSource(
                    GenerateExtraInformationString(extra, minorSeverity, logLevel) + _systemInfoProvider.SystemInformation),
                "system.txt");
            // The zip is complete on disk only after CommitUpdate and Close, which the byte read
            // below relies on.
            zipFile.CommitUpdate();
            zipFile.Close();

            try
            {
                var logNumberOnServer = _logFilesSender.SendLogFile(File.ReadAllBytes(zipFileName), contentType:"application/zip");

                Log.Info($"Saved exception as log number {logNumberOnServer}");

                // The success message is logged only through ExecutionFlags.RunDebug.
                ExecutionFlags.RunDebug(() =>
                {
                    Log.Info($"Success! Your log number is #{logNumberOnServer}. You can quote this to support staff so they can locate the issue.");
                });
            }
            catch(LicenseValidationException e)
            {
                Log.Warn("WARNING: Could not contact validation server. Exception not sent in to Sentry.", e);
            }
            finally
            {
                // clean up
                EliminateExceptionFolder(zipFileName);
            }
        }
        
        /// <summary>
        /// Uses the exception's own alternate string when it implements the interface checked
        /// below, otherwise its standard ToString.
        /// </summary>
        private static string ToStringObfuscate(Exception exception)
        {
            if (exception is INeedObfuscation obfuscation)
            {
                return obfuscation.ToObfuscatedString();
            }

            return exception.ToString();
        }

        /// <summary>
        /// Removes the zip, then its folder. The non-recursive delete succeeds only when the folder
        /// is empty, and only IOException is swallowed in either step.
        /// </summary>
        private static void EliminateExceptionFolder(string zipFileName)
        {
            try
            {
                File.Delete(zipFileName);
            }
            catch (IOException)
            {
                // can't clean up but that's ok
            }

            try
            {
                var directoryName = Path.GetDirectoryName(zipFileName);
                if (directoryName != null)
                {
                    Directory.Delete(directoryName, recursive: false);
                }
            }
            catch (IOException)
            {
                // can't clean up but that's ok
            }
        }

        /// <summary>
        /// Generates a `key1: value1 \r\n key2: value2...` format
        /// </summary>
        public static string GenerateExtraInformationString(IDictionary<string, string> extra,
            bool minorSeverity, LogLevel logLevel)
        {
            // Writes into the caller's dictionary, so that dictionary gains the fixed keys below,
            // and any caller value under the same key is replaced.
            extra ??= new Dictionary<string, string>();

            extra["Severity"] = minorSeverity ? "Minor" : "Major";
            extra["LogLevel"] = logLevel.ToString().ToLowerInvariantQuiet();
            // Passes an empty product ID, giving machine name, folder-creation ticks and an empty
            // last part.
            extra["Identifier"] = IdentityProvider.GetIdentifiersStatic("");

            try
            {
                var p = Process.GetCurrentProcess();
                extra["Process.Memory.WorkingSet"] = p.WorkingSet64.LongToStr();
                extra["Process.Memory.PeakWorkingSet"] = p.PeakWorkingSet64.LongToStr();
                extra["Process.Memory.VirtualMemorySize"] = p.VirtualMemorySize64.LongToStr();
                extra["Process.Memory.PeakVirtualMemorySize"] = p.PeakVirtualMemorySize64.LongToStr();
                extra["Process.Memory.PagedMemorySize"] = p.PagedMemorySize64.LongToStr();
                extra["Process.Memory.PeakPagedMemorySize"] = p.PeakPagedMemorySize64.LongToStr();
                // Measures elapsed time from process start, with both times in local time.
                extra["Process.RunningTime"] = (DateTime.Now - p.StartTime).ToString();
                extra["Process.ProcessorTime"] = p.TotalProcessorTime.ToString();
                extra["Process.Path"] = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process) ?? "";
            }
            catch (Exception e)
            {
                // Keys set before the failure stay, and the error text is added alongside them.
                extra["Process.InformationCollectionError"] = e.ToString();
            }

            var extraString = "";
            foreach (var key in extra.Keys)
            {
                Assert.That(key is not null, "key != null");
                // Carriage returns are removed inside each entry, and every entry ends with CRLF;
                // for example, Severity Major becomes "Severity: Major" followed by CRLF.
                extraString += $"{key}: {extra[key]}".Replace("\r", "");
                extraString += "\r\n";
            }

            return extraString;
        }

        private static string GetPathInExceptionFolder(string filename)
        {
            // A new GUID folder per call keeps concurrent sends from sharing a file and lets
            // cleanup delete the folder.
            var emptyFolderPath = Path.Combine(ExceptionFolderPath, Guid.NewGuid().ToString());
            Directory.CreateDirectory(emptyFolderPath);
            return Path.Combine(emptyFolderPath, filename);
        }
    }
}
