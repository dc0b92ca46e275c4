namespace Lornetec.CompareTool.Profiles.Serialization;

/// <summary>
/// One stored redline profile in any of its serialized versions; its version picks the migrations
/// that turn it into the working model.
/// </summary>
internal interface IRedlineProfileDto : IProfilesVersion
{
}
