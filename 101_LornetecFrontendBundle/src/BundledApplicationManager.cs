/*
 * Builds JavaScript calls to methods on the page's window-level app manager object and passes each
 * one to the script delegate given at construction.
 */
using System;

namespace Lornetec.FrontendBundle
{
    public class BundledApplicationManager : IBundledAppManager
    {
        readonly Action<string> _executeScript;

        public BundledApplicationManager(Action<string> executeScript)
        {
            _executeScript = executeScript;
        }

        public void Clear()
        {
            // Unlike the staging calls, this is not wrapped in try/catch, so a missing manager
            // object causes an error in the page.
            _executeScript($"window.{BundleResources.AppManagerName}.clear();");
        }

        /// <summary>
        /// Doubled braces are literal braces in the interpolated string. For example,
        /// "stageSettings" yields window['bundledAppManager'].stageSettings() inside a try whose
        /// catch writes the error and a hint to the browser console instead of throwing.
        /// </summary>
        static string RootFunction(string function) => 
            $@"
    try {{
        window['{BundleResources.AppManagerName}'].{function}();
    }} catch (e) {{
        console.error(e);
        console.error('This error typically occurs if you have enabled the local bundle server and have forgotten to start it. It can also occur if your bundle assets have somehow been corrupted. Please check that you have restored the bundle package');
    }}";

        public void StageComparisonViewer()
        {
            var script = RootFunction("stageComparisonViewer");
            _executeScript(script);
        }

        public void StageFileManager()
        {
            var script = RootFunction("stageFileManager");
            _executeScript(script);
        }

        public void StageDataUtilities()
        {
            var script = RootFunction("stageDataUtilities");
            _executeScript(script);
        }

        public void StageFilterSettings()
        {
            var script = RootFunction("stageFilterSettings");
            _executeScript(script);
        }

        public void StageTagsSettings()
        {
            var script = RootFunction("stageTagsSettings");
            _executeScript(script);
        }

        public void StageSettings()
        {
            var script = RootFunction("stageSettings");
            _executeScript(script);
        }
    }
}
