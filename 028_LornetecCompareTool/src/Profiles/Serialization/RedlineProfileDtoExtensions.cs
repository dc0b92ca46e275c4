using Lornetec.CompareTool.Profiles.Migration;

namespace Lornetec.CompareTool.Profiles.Serialization;

internal static class RedlineProfileDtoExtensions
{
    /// <summary>
    /// Migrates a stored profile of any version to the working model, then marks it read-only (or
    /// not) and gives it the team name it was loaded for (null: not a team profile).
    /// </summary>
    internal static RedlineProfileSettings ToRedlineProfile(this IRedlineProfileDto redlineProfileDto, bool readOnly, string? teamName)
    {
        return new RedlineProfileMigrator().ToRedlineProfileSettings(redlineProfileDto) with
        {
            ReadOnly = readOnly,
            TeamName = teamName
        };
    }
}
