namespace Lornetec.CompareTool.CommandLineOptions;

/// <summary>
/// Marker for the outcome of <see cref="CommandLineOptionsParser" />: each kind of command line is
/// its own options class.
/// </summary>
public interface ICommandLineOptions;
