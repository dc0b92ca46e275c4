// The desktop's part of a Word comparison: start the Orleans runner cluster, send one
// DocxCompareRequest, print where the results are (or the error that comes back, exit code 1).
//   dotnet run --project examples/CompareRunnerExample -- left.docx right.docx
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Docx.Common;
using Lornetec.Office.Word;
using Lornetec.Utilities.NetStandard.Files;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: CompareRunnerExample <left.docx> <right.docx>");
    return 2;
}

// Warnings and errors of this process (the runner service, the Orleans client) go to the console.
log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Program).Assembly));
((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository(typeof(Program).Assembly)).Root.Level = log4net.Core.Level.Warn;

var config = new RunnerConfig(
    launchTimeout: TimeSpan.FromMinutes(1),
    comparisonTimeout: TimeSpan.FromMinutes(5),
    loadTimeout: TimeSpan.FromMinutes(1),
    runnerProcessMax: 2,
    wordInteropInstancePolicy: WordInteropInstancePolicy.MultipleInstance)
{
    // Word interop (the desktop's default engine) is Windows-only; the layout engine runs everywhere.
    DocxToPdfConversionEngine = DocxToPdfConversionEngine.DocxLayout,
};

using var runners = new OrleansRunnersService();
runners.StartPools(config);

var request = new DocxCompareRequest(new ContextId("example-" + Guid.NewGuid().ToString("N")))
{
    LeftDocxFilePath = new FilePath(Path.GetFullPath(args[0])),
    RightDocxFilePath = new FilePath(Path.GetFullPath(args[1])),
};
DocxCompareResponse response;
try
{
    response = await runners.RunAsync<DocxCompareResponse>(request);
}
catch (Exception error)
{
    // What came back from the worker silo in place of a result.
    Console.Error.WriteLine(error);
    return 1;
}

Console.WriteLine($"revision: {response.RevisionDocxFilePath}");
if (response.LeftSourcePath is { } left) Console.WriteLine($"left source: {left}");
if (response.RightSourcePath is { } right) Console.WriteLine($"right source: {right}");
return 0;
