/*
 * Immutable settings record; HideChanges defaults to false.
 */
namespace Lornetec.CompareTool.CompareSelector;

public record NonPersistentSettings(
    bool HideChanges = false);
