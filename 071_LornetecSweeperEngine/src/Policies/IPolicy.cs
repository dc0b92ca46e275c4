/*
 * Maps a resource path and a metadata kind to a cleaning action.
 */
namespace Lornetec.Sweeper.Engine.Policies
{
    public interface IPolicy
    {
        CleaningAction GetAction(Reports.ResourcePath path, MetadataKind kind);
    }
}
