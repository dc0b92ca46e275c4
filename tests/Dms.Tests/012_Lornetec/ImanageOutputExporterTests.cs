/*
 * Checks that, under the PreviousLocation policy, an iManage export starts its upload in the
 * folder where the previous upload went. The first export records a null initial folder, and the
 * second records "LIB!42". The service is a DispatchProxy: UploadFile answers with document
 * "LIB!55.1" in library "LIB", GetContainerId("LIB", 55) answers 42, and any other call fails.
 */
using System.Collections.Generic;
using System.Reflection;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Dms.Tests;

public sealed class ImanageOutputExporterTests
{
    [Fact]
    public void PreviousLocationStartsTheNextUploadInTheFolderOfTheLastUpload()
    {
        // DispatchProxy.Create needs a proxy type that is not sealed and has a parameterless
        // constructor, which is why UploadingService is a public, unsealed class.
        var service = DispatchProxy.Create<IImanageService, UploadingService>();
        var exporter = new ImanageOutputExporter(service, new NoOpenSettings());
        var options = new ExporterOptions(ExportInitialDirectoryPolicy.PreviousLocation, (null, null));
        var target = new[] { new ExportTarget(new FilePath("/tmp/result.docx"), new FileName("result.docx")) };

        exporter.Export(target, options);
        exporter.Export(target, options);

        // The proxy instance derives from UploadingService, so casting through object reaches its
        // recorded list.
        Assert.Equal(new string[] { null, "LIB!42" }, ((UploadingService)(object)service).InitialFolders);
    }

    private sealed class NoOpenSettings : IImanageUserSettings
    {
        public bool OpenDocumentAfterExport => false;
    }

    /// <summary>Uploads "LIB!55.1" into folder 42 and notes the initial folder of every upload.</summary>
    public class UploadingService : DispatchProxy
    {
        public List<string> InitialFolders { get; } = new();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            switch (targetMethod.Name)
            {
                case nameof(IImanageService.UploadFile):
                    // The test reads the third argument of UploadFile as the upload's initial
                    // folder.
                    InitialFolders.Add((string)args[2]);
                    return ImanageResponse.Success(new ImanageSimplifiedDocument("LIB!55.1", "https://imanage.example.test/LIB!55.1", "LIB"));
                // The guard matches only the library "LIB" and the number 55 from the uploaded id
                // "LIB!55.1"; any other pair falls through to the failure.
                case nameof(IImanageService.GetContainerId) when (string)args[0] == "LIB" && (long)args[1] == 55:
                    return ImanageResponse.Success(42);
                default:
                    // Every other method or argument pair gets a failed int response.
                    return ImanageResponse.Failure<int>("unexpected call");
            }
        }
    }
}
