/*
 * Holds the key strings for matter metadata. TemplateCopy, unlike the rest, ends in a colon.
 */
namespace Lornetec.Bind.Engine.Matter.Schema;

internal static class MetaKeys
{
    public const string MinReaderVersion = "minReaderVersion";
    public const string MatterId = "matterId";
    public const string Revision = "revision";
    public const string SavedRevision = "savedRevision";
    public const string Location = "location";
    public const string FileStamp = "fileStamp";
    public const string FollowedThrough = "followedThrough";
    public const string WrittenBy = "writtenBy";
    public const string TemplateCopy = "templateCopy:";
}
