/*
 * Advances a profile DTO from VersionFrom to the following version.
 */
namespace Lornetec.CompareTool.Profiles.Migration;

internal interface IDtoMigrator
{
	int VersionFrom { get; }

	object ToNext( object redlineDto );
}
