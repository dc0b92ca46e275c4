/*
 * Describes a rule that applies a cleaning action to one metadata kind within a document family.
 * Family is not required and falls back to its enum default when unset.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record PolicyRuleDto : IPolicyRuleDto
{
    /// <inheritdoc cref="IPolicyRuleDto.Family" />
    public EDocumentFamily Family { get; set; }

    /// <inheritdoc cref="IPolicyRuleDto.Kind" />
    public required EMetadataKind Kind { get; set; }

    /// <inheritdoc cref="IPolicyRuleDto.Action" />
    public required CleaningActionDto Action { get; set; }

    /// <inheritdoc cref="IPolicyRuleDto.Action" />
    ICleaningActionDto IPolicyRuleDto.Action
    {
        get => Action;
        // Interface writes throw, which keeps Action a concrete CleaningActionDto.
        set => throw new NotSupportedException("Use the concrete Action property");
    }
}
