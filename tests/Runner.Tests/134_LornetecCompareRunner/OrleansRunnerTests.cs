using System;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Runner.Tests;

/// <summary>
/// The desktop's default runner: OrleansRunnersService starts the primary silo and the worker silos as child
/// processes (the Lornetec.CompareRunner apphost beside the test assembly) and sends the request through them.
/// </summary>
public sealed class OrleansRunnerTests : IDisposable
{
    private readonly string _folder = System.IO.Directory.CreateTempSubdirectory("orleans-runner-").FullName;

    public void Dispose() => System.IO.Directory.Delete(_folder, recursive: true);

    [Fact(Skip = "requests carry FilePath, which has no JSON form yet (042), and each silo builds the real licence " +
                 "signature check, whose public key is a placeholder (043)")]
    public async Task DocxCompareRunsOnAWorkerSilo()
    {
        var left = RunnerFiles.Docx(_folder, "left.docx", "The quick brown fox jumps over the lazy dog.");
        var right = RunnerFiles.Docx(_folder, "right.docx", "The quick red fox jumps over the lazy dog.");
        using var runners = new OrleansRunnersService();
        runners.StartPools(RunnerHarness.Config());

        var response = await runners.RunAsync<DocxCompareResponse>(new DocxCompareRequest(RunnerHarness.NewContext())
        {
            LeftDocxFilePath = new FilePath(left),
            RightDocxFilePath = new FilePath(right),
        });

        var (inserted, deleted) = RunnerFiles.Revisions(response.RevisionDocxFilePath);
        Assert.Contains("red", inserted);
        Assert.Contains("brown", deleted);
    }
}
