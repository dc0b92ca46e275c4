using System;
using System.Linq;
using System.Reflection;
using log4net;

namespace Lornetec.WebFrame.Avalonia
{
    /// <summary>
    /// Registers extra custom scheme names with WebView's bundled
    /// Xilium.CefGlue without patching upstream's <c>SupportedSchemes</c> list.
    /// Mutates <c>WebViewLoader.CustomSchemes</c> reflectively.
    /// </summary>
    public static class CustomSchemeRegistration
    {
        private static readonly ILog Log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod()!.DeclaringType);

        private const string LoaderTypeName = "WebViewControl.WebViewLoader, WebViewControl.Avalonia";
        private const string BackingFieldName = "<CustomSchemes>k__BackingField";

        /// <summary>
        /// Appends <paramref name="schemeNames"/> to WebView's internal scheme list,
        /// preserving existing entries. Safe to call multiple times. Call before
        /// constructing any <c>WebView</c>: CefGlue iterates once per OnWebKitInitialized.
        /// </summary>
        public static void Register(params string[] schemeNames)
        {
            // Null or empty input returns before any reflection, so it cannot throw.
            if (schemeNames == null || schemeNames.Length == 0)
                return;

            var loaderType = Type.GetType(LoaderTypeName)
                ?? throw new InvalidOperationException($"Type not found: {LoaderTypeName}");

            // This is the compiler-generated backing field of the static auto-property
            // CustomSchemes; renaming that property upstream makes this throw.
            var field = loaderType.GetField(BackingFieldName, BindingFlags.Static | BindingFlags.NonPublic)
                ?? throw new InvalidOperationException($"Field not found: {BackingFieldName}");

            var existing = (string[])(field.GetValue(null) ?? Array.Empty<string>());
            // Blank names are dropped and duplicates removed case-insensitively, so repeated calls
            // are idempotent.
            var merged = existing
                .Concat(schemeNames)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();

            // Equal length means nothing new was added, so the field is left untouched and nothing
            // is logged.
            if (merged.Length == existing.Length)
                return;

            field.SetValue(null, merged);
            Log.Info("Registered extra custom schemes: " + string.Join(",", schemeNames) + "; full list: " + string.Join(",", merged));
        }
    }
}
