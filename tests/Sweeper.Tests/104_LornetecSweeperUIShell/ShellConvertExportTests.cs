/*
 * Tests document.convertToPdf and document.export through a ShellHarness. With no converter
 * registered, conversion must hand back the original bytes under a new handle, report an
 * unsupported-file issue and retire the source handle. Export first cleans a docx through the
 * harness, then sends its handle to the exporter. With a recording DMS registered in the Autofac
 * builder, the cleaned file must arrive and be reported saved; without one, the outcome must fail
 * with a reason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI;
using Xunit;
using static Lornetec.Sweeper.Tests.ShellDocuments;

namespace Lornetec.Sweeper.Tests;

/// <summary>document.convertToPdf and document.export to a DMS through the shell's handlers.</summary>
[Collection(ShellCollection.Name)]
public class ShellConvertExportTests
{
    /// <summary>The DMS side of an export (the platform registers the real one): keeps what it is sent.</summary>
    private sealed class RecordingDms : IDmsExporter
    {
        /// <summary>
        /// Each call appends the export name and the bytes read from disk at the item's source
        /// path, in the order received.
        /// </summary>
        public List<(string Name, byte[] Bytes)> Received { get; } = [];

        /// <summary>
        /// Reports every item saved with document id doc-42, which the test then expects in the
        /// response outcome, and returns a successful summary.
        /// </summary>
        public DmsExportSummary ExportToImanageDifferentFolders(IReadOnlyList<DmsExportItem> files)
        {
            foreach (var file in files)
            {
                Received.Add((file.Target.ExportName.ToString(), File.ReadAllBytes(file.Target.Source.ToString())));
                file.ReportSaved(file.Target.ExportName.ToString(), "doc-42", "1");
            }

            return new DmsExportSummary(true);
        }

        /// <summary>
        /// Every other exporter route throws, so a request routed anywhere but the method above
        /// fails the test instead of passing quietly.
        /// </summary>
        public DmsExportSummary ExportToSharePointPerFile(IReadOnlyList<DmsExportItem> files) => throw new NotSupportedException();
        public DmsExportSummary ExportToSharePointBulk(IReadOnlyList<DmsExportItem> files, Action<int, int>? onProgress = null) => throw new NotSupportedException();
        public DmsExportSummary ExportToImanageAsNewVersions(IReadOnlyList<DmsExportItem> files) => throw new NotSupportedException();
        public DmsExportSummary ExportToImanageBulk(IReadOnlyList<DmsExportItem> files, Action<int, int>? onProgress = null) => throw new NotSupportedException();
        public DmsExportSummary ExportToNetDocuments(IReadOnlyList<DmsExportItem> files) => throw new NotSupportedException();
        public DmsExportSummary ExportToNetDocumentsBulk(IReadOnlyList<DmsExportItem> files, Action<int, int>? onProgress = null) => throw new NotSupportedException();
        public DmsExportSummary ExportToQuaritraPerFile(IReadOnlyList<DmsExportItem> files) => throw new NotSupportedException();
    }

    [Fact]
    public async Task Convert_without_a_registered_converter_keeps_the_document_and_reports_it_unsupported()
    {
        using var shell = new ShellHarness();
        var docx = MakeDocx();
        var source = await shell.Stage("report.docx", docx);

        var response = await shell.Query("document.convertToPdf", new { handle = source.Value });

        // Assert.Single also checks that exactly one issue is reported.
        Assert.Equal("unsupported-file", (string?)Assert.Single(response["issues"]!)["issue"]);
        Assert.Equal("report.docx", (string?)response["outputPath"]);
        // The result handle is deserialized from the JSON and must yield the staged bytes
        // unchanged.
        Assert.Equal(docx, shell.Bytes(response["handle"]!.ToObject<ArtefactHandle>()));
        // The source handle is given up once the result is registered.
        Assert.Throws<UnknownArtefactException>(() => shell.Bytes(source));
    }

    [Fact]
    public async Task Dms_export_uploads_the_cleaned_file()
    {
        var dms = new RecordingDms();
        // The configure callback registers the recorder as the IDmsExporter in the container the
        // harness builds.
        using var shell = new ShellHarness(c => c.Builder.RegisterInstance(dms).As<IDmsExporter>());
        // The clean response carries the handle of the cleaned artefact, which the export request
        // passes on.
        var (cleaned, _) = await shell.Clean("report.docx", MakeDocx());

        var response = await shell.Query("document.export", new { handles = new[] { cleaned["handle"] }, exporter = "imanage", bundle = "none" });

        Assert.True((bool)response["success"]!);
        var outcome = Assert.Single(response["outcomes"]!);
        Assert.Equal("saved", (string?)outcome["status"]);
        Assert.Equal("doc-42", (string?)outcome["documentId"]);
        // Exactly one file must reach the recorder, under the source file's name. Its bytes must
        // be the cleaned document: no creator, body text intact.
        var (name, bytes) = Assert.Single(dms.Received);
        Assert.Equal("report.docx", name);
        using var doc = WordprocessingDocument.Open(new MemoryStream(bytes), false);
        Assert.True(string.IsNullOrEmpty(doc.PackageProperties.Creator));
        Assert.Equal(Body, doc.MainDocumentPart!.Document.Body!.InnerText);
    }

    [Fact]
    public async Task Dms_export_without_a_dms_integration_fails_per_file()
    {
        using var shell = new ShellHarness();
        var (cleaned, _) = await shell.Clean("report.docx", MakeDocx());

        var response = await shell.Query("document.export", new { handles = new[] { cleaned["handle"] }, exporter = "imanage", bundle = "none" });

        Assert.False((bool)response["success"]!);
        var outcome = Assert.Single(response["outcomes"]!);
        Assert.Equal("failed", (string?)outcome["status"]);
        Assert.Equal("iManage integration is not available.", (string?)outcome["reason"]);
    }
}
