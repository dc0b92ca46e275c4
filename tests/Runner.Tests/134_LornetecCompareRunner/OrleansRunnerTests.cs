using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Runner.Tests;

/// <summary>
/// The desktop's default runner: OrleansRunnersService starts the primary silo and the worker silos as child
/// processes (the Lornetec.CompareRunner apphost beside the test assembly) and sends the request through them.
/// A worker silo builds the real licence validator, whose public key is 043's placeholder, so the request ends
/// there and the worker's failure is what comes back.
/// </summary>
public sealed class OrleansRunnerTests : IDisposable
{
    private readonly string _folder = System.IO.Directory.CreateTempSubdirectory("orleans-runner-").FullName;

    public void Dispose() => System.IO.Directory.Delete(_folder, recursive: true);

    [Fact]
    public async Task DocxCompareReachesAWorkerSiloAndItsLicenceFailureComesBack()
    {
        var left = RunnerFiles.Docx(_folder, "left.docx", "The quick brown fox jumps over the lazy dog.");
        var right = RunnerFiles.Docx(_folder, "right.docx", "The quick red fox jumps over the lazy dog.");
        using var runners = new OrleansRunnersService();
        runners.StartPools(RunnerHarness.Config());
        // Bounded, so a cluster that never comes up fails the test instead of holding it for the runner's timeouts.
        using var deadline = new CancellationTokenSource(TimeSpan.FromMinutes(2));

        var error = await Assert.ThrowsAsync<Autofac.Core.DependencyResolutionException>(() =>
            runners.RunAsync<DocxCompareResponse>(new DocxCompareRequest(RunnerHarness.NewContext())
            {
                LeftDocxFilePath = new FilePath(left),
                RightDocxFilePath = new FilePath(right),
            }, deadline.Token));

        // The worker could not build its request handler: the validator's signature check has no public key.
        Assert.StartsWith("An exception was thrown while activating Lornetec.CompareRunner.PDFCompare.RequestHandler", error.Message);
        Assert.EndsWith("Lornetec.Licensing.Validation.EncryptionWrapper.", error.Message);
        Assert.IsType<System.Security.Cryptography.CryptographicException>(error.InnerException?.InnerException);
    }
}
