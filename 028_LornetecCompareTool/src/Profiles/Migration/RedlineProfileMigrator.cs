/*
 * Moves a profile DTO through a chain of migrators, starting at the DTO's own version, until the
 * result is the working RedlineProfileSettings model.
 */
using Lornetec.CompareTool.Profiles.Serialization;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.CompareTool.Profiles.Migration;

internal class RedlineProfileMigrator
{
    private readonly List<IDtoMigrator> _migrators;

    public RedlineProfileSettings ToRedlineProfileSettings(IRedlineProfileDto redlineProfile)
    {
        object migratedChainItem = redlineProfile;

        // A version-2 DTO runs i = 2 and then 3, which applies DtoV2ToV3Migrator and then
        // DtoV3ToWorkingModelMigrator.
        for (var i = redlineProfile.Version; i <= _migrators.Count; i++)
        {
            var migrator = _migrators[i - 1];
            Assert.That(migrator.VersionFrom == i);

            migratedChainItem = migrator.ToNext(migratedChainItem);
        }

        return (RedlineProfileSettings)migratedChainItem;
    }

    public RedlineProfileMigrator()
    {
        _migrators = new List<IDtoMigrator>
        {
            new DtoV1ToV2Migrator(),
            new DtoV2ToV3Migrator(),
            new DtoV3ToWorkingModelMigrator()
        };
    }
}
