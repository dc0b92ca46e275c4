using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Policies;

/// <summary>
/// Maps a leaf <see cref="ResourcePath"/> plus a <see cref="MetadataKind"/> discriminator to the <see cref="CleaningAction"/> to perform.
/// </summary>
public interface IPolicy
{
    /// <summary>
    /// The path is a leaf resource, so different embedded parts can receive different actions for
    /// the same kind.
    /// </summary>
    CleaningAction GetAction(ResourcePath path, MetadataKind kind);
}
