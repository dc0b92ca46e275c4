namespace Lornetec.CompareTool.CommandLineOptions;

/// <summary>
/// Installation scope of --initialize and --cleanup-init: the current user or all users on this
/// machine.
/// </summary>
public enum Scope
{
    User,
    System
}
