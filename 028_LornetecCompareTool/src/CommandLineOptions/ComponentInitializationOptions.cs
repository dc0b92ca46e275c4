namespace Lornetec.CompareTool.CommandLineOptions;

public sealed partial record ComponentInitializationOptions
{
    /// <summary>
    /// True when an install or a cleanup scope was given; a parse that sets neither is not an
    /// initialization request.
    /// </summary>
    public bool HasValue => Initialize.HasValue || CleanupInit.HasValue;
}
