/*
 * Points the WebView2 runtime at a browser folder shipped under the installation directory, picked
 * by process bitness, through an environment variable.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;

namespace Lornetec.CompareTool
{
    public class WebView2Setup
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// For example, a 64-bit process resolves to the installation directory plus webview2\x64.
        /// </summary>
        public static string LibPath =>
            Path.Combine(
                AppDomain.CurrentDomain.SetupInformation.ApplicationBase, // installation dir
                "webview2",
                Environment.Is64BitProcess ? "x64" : "x86");

        public void Initialize()
        {
            try
            {
                var libPath = LibPath;
                // Process scope leaves user and machine environments untouched; any failure is
                // logged, not thrown.
                Environment.SetEnvironmentVariable(
                    "WEBVIEW2_BROWSER_EXECUTABLE_FOLDER",
                    libPath,
                    EnvironmentVariableTarget.Process);
            }
            catch (Exception exception)
            {
                Log.Error($"Unable to set WebView2 exe path", exception);
            }
        }
    }
}
