using System;
using System.IO;
using Autofac;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Licensing;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Common;
using Lornetec.Ioc;
using Lornetec.Licensing.Validation;
using Lornetec.Office.Word;
using Xunit;
using RequestBase = Lornetec.DesktopCommunicationUtils.Messages.RequestBase;

namespace Lornetec.Runner.Tests;

/// <summary>
/// The runner's in-process worker: the process container a runner silo loads (CompareRunnerModule and the licence
/// validation module; the tracking code reads IocContainer.Instance), and per request a RequestScope and the
/// RequestHandler, as PersistentRunnersService's worker threads and the silo's dispatcher do.
/// The publisher's public key is not in the repository (043's resource holds a placeholder, so the real signature
/// check cannot be built): a check that refuses every signature stands in for it, so no licence is ever valid.
/// </summary>
public sealed class RunnerHarness : IDisposable
{
    private readonly IocContainer _container = IocContainer.Instance;

    public RunnerHarness()
    {
        System.IO.Directory.CreateDirectory(Folder);
        var config = Config();
        _container.Load(
            new CompareRunnerModule(new WordInteropPolicy { InstancePolicy = config.WordInteropInstancePolicy }, config.DocxToPdfConversionEngine),
            new CompareToolLicenseValidationModule());
        _container.Builder.RegisterInstance(new RefusingSignatureCheck()).As<IEncryptionWrapper>();
        _container.Start();
    }

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "runner-" + Guid.NewGuid().ToString("N"));

    /// <summary>Word interop (the desktop's default engine) is Windows-only; the layout engine runs here.</summary>
    public static RunnerConfig Config() =>
        new RunnerConfig(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(1), 2,
            WordInteropInstancePolicy.MultipleInstance)
        {
            DocxToPdfConversionEngine = DocxToPdfConversionEngine.DocxLayout,
        };

    public static ContextId NewContext() => new("test-" + Guid.NewGuid().ToString("N"));

    public string PathOf(string name) => Path.Combine(Folder, name);

    /// <summary>Handles the request as a runner worker does; an error reply fails the test with its message.</summary>
    public TResponse Run<TResponse>(RequestBase request) where TResponse : ResponseBase
    {
        using var scope = RequestScope.Start(_container, request);
        var response = scope.Get<RequestHandler>().Handle(request);
        if (response is ExceptionResponse error)
        {
            Assert.Fail($"{request.GetType().Name} failed: {error.FriendlyErrorMessage}\n{error.Exception?.ToException()}");
        }

        return Assert.IsType<TResponse>(response);
    }

    public void Dispose()
    {
        _container.Dispose();
        try { System.IO.Directory.Delete(Folder, recursive: true); } catch (IOException) { }
    }

    private sealed class RefusingSignatureCheck : IEncryptionWrapper
    {
        public bool Verify(byte[] blob, string signatureToVerify) => false;
    }
}

[CollectionDefinition(Name)]
public sealed class RunnerCollection : ICollectionFixture<RunnerHarness>
{
    public const string Name = "runner";
}
