/*
 * An IPolicy that ignores the resource path and metadata kind and returns one fixed action;
 * Preserve and Remove build a new instance on each access.
 */
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Policies;

public class DefaultPolicy : IPolicy
{
    private readonly CleaningAction _action;

    public DefaultPolicy(CleaningAction action)
    {
        _action = action;
    }
    
    public CleaningAction GetAction(ResourcePath path, MetadataKind kind) => _action;

    public static DefaultPolicy Preserve => new(new CleaningAction.Preserve());
    public static DefaultPolicy Remove => new(new CleaningAction.Remove());
}
