/*
 * Bundles loaded profiles with an editable flag, an optional warning, and enforced rules that
 * default to empty.
 */
namespace Lornetec.Sweeper.Types.Storage;

public record ProfileLoadResult
{
    public required ProfileCollection Profiles { get; init; }

    public required bool IsEditable { get; init; }

    public string? Warning { get; init; }

    public EnforcedCleaningRules EnforcedRules { get; init; } = EnforcedCleaningRules.Empty;
}
