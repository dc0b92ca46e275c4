/*
 * Defines a private static settings namespace named "Preview" and no settings.
 */
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.Configuration;

internal class PreviewConfigurationRegistry
{
    private static readonly TelemetrySettingsNamespace SettingsNamespace = new("Preview");
}
