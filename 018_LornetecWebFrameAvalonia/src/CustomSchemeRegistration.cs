using System;
using System.Linq;
using System.Reflection;

namespace Lornetec.WebFrame.Avalonia;

using log4net;
using System.Reflection;

/// <summary>
/// Adds extra scheme names to the library's static <c>WebViewLoader.CustomSchemes</c>
/// list. The library only registers the schemes in that list, so a host that serves
/// URLs on additional schemes must extend it before any browser instance is constructed.
/// </summary>
public static class CustomSchemeRegistration
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private const string LoaderTypeName = "WebViewControl.WebViewLoader, WebViewControl.Avalonia";
    /// <summary>
    /// Names the backing field behind the library's CustomSchemes property. If the library changes
    /// that property, Register throws.
    /// </summary>
    private const string BackingFieldName = "<CustomSchemes>k__BackingField";

    /// <summary>
    /// Null or empty input does nothing. Blank names are dropped and duplicates are removed
    /// ignoring case, with new names appended after the existing ones. For example, {"app"} plus
    /// ("APP", "x") gives {"app", "x"}.
    /// </summary>
    public static void Register(params string[] schemeNames)
    {
        if (schemeNames == null || schemeNames.Length == 0)
        {
            return;
        }

        var type = Type.GetType(LoaderTypeName)
            ?? throw new InvalidOperationException("Type not found: " + LoaderTypeName);
        var field = type.GetField(BackingFieldName, BindingFlags.Static | BindingFlags.NonPublic)
            ?? throw new InvalidOperationException("Field not found: " + BackingFieldName);

        var existing = (string[]?)field.GetValue(null) ?? Array.Empty<string>();
        var merged = existing
            .Concat(schemeNames)
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // An unchanged length means nothing new was added, so the field isn't written.
        if (merged.Length == existing.Length)
        {
            return;
        }

        field.SetValue(null, merged);
        Log.Info($"Registered extra custom schemes: {string.Join(",", schemeNames)}; full list: {string.Join(",", merged)}");
    }
}
