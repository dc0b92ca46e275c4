/*
 * Logs the delimited argument values one per line, each passed through LinkRedaction.ForLog. It
 * then builds launcher params from the values with ComparisonLauncherParamsBuilder and launches
 * the UI.
 */
using log4net;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.FileProcessing;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.ComparisonOperations;

public class DelimitedArgumentsHandler
{
    private readonly IMainUiLauncher _uiLauncherService;
    private readonly ComparisonLauncherParamsBuilder _comparisonLauncherParamsBuilder;
    private static readonly ILog Log = LogManager.GetLogger(typeof(DelimitedArgumentsHandler));

    public DelimitedArgumentsHandler(IMainUiLauncher uiLauncherService, ComparisonLauncherParamsBuilder comparisonLauncherParamsBuilder)
    {
        _uiLauncherService = uiLauncherService;
        _comparisonLauncherParamsBuilder = comparisonLauncherParamsBuilder;
    }

    public void Handle(DelimitedArguments arguments)
    {
        Log.Info($"Handling delimited arguments:\n{string.Join("\n", arguments.Values.Select(LinkRedaction.ForLog))}");
        // The raw values, not their logged forms, go to the builder as an array in their original
        // order.
        var comparisonLauncherParams = _comparisonLauncherParamsBuilder.FromArgs(arguments.Values.ToArray());

        _uiLauncherService.Launch(comparisonLauncherParams, SessionLaunchSource.Default);
    }
}
