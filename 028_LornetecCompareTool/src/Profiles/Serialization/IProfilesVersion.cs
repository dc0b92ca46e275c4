/*
 * Exposes the version number carried by serialized profile data.
 */
namespace Lornetec.CompareTool.Profiles.Serialization;

internal interface IProfilesVersion
{
	int Version { get; }
}
