/*
 * Endpoint entry in the JSON list. DisplayName appends " (default)" when IsDefault is set.
 */
namespace Lornetec.Dms.Imanage.Config;

public sealed class ImanageEndpoint
{
    public string Name { get; set; } = "";
    public string Url { get; set; } = "";
    public bool IsDefault { get; set; }

    public string DisplayName => IsDefault ? Name + " (default)" : Name;
}
