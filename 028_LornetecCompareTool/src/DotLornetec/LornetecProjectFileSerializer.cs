/*
 * Writes the comparison currently shown in ComparisonWindowContext as a zip archive. SaveAs
 * chooses between a side-by-side project and a redline project; both store the compared files
 * under left/ and right/ and an index.json that the launcher reads back. The redline project also
 * packs the redline docx and PDF, the revision file and local copies of the original inputs under
 * original/. ExportForViewer packs the changes, the scroll map and freshly prepared PDFs of both
 * inputs, with no index. Each archive is built fully in memory before savePath is opened, so a
 * failure while packing leaves any existing file at savePath unchanged.
 */
using System;
using System.IO;
using System.IO.Compression;
using log4net;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.CompareTool.InputFile;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DotLornetec
{
    public class LornetecProjectFileSerializer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LornetecProjectFileSerializer));
        /// <summary>
        /// Source of the inputs, prepared files and temp-file sets. It is read on every call, so
        /// each save reflects the comparison current at that moment.
        /// </summary>
        private readonly ComparisonWindowContext _comparisonWindowContext;
        private readonly DocumentPreparationService _documentPreparationService;
        /// <summary>
        /// Supplies the password for each input when it is prepared again for export.
        /// </summary>
        private readonly InputPasswordProvider _inputPasswordProvider;

        public LornetecProjectFileSerializer(ComparisonWindowContext comparisonWindowContext,
            DocumentPreparationService documentPreparationService, InputPasswordProvider inputPasswordProvider)
        {
            _comparisonWindowContext = comparisonWindowContext;
            _documentPreparationService = documentPreparationService;
            _inputPasswordProvider = inputPasswordProvider;
        }

        /// <summary>
        /// Prepares both inputs again and packs the result files as left/original.pdf and
        /// right/original.pdf next to the changes and scroll map. Returns false, writing nothing,
        /// when either prepared file is missing. Throws through AssertNotNull when no side-by-side
        /// temp files exist.
        /// </summary>
        public bool ExportForViewer(string savePath)
        {
            var output = _comparisonWindowContext.TempFilesSet.AssertNotNull();
            var changesPath = output.Changelist;
            var scrollmapPath = output.Scrollmap;

            using var documentLeftResult = Run(_comparisonWindowContext.Context.LeftInput);
            using var documentRightResult = Run(_comparisonWindowContext.Context.RightInput);

            var left = documentLeftResult.GetResultFile();
            var right = documentRightResult.GetResultFile();

            using var memStream = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(memStream, ZipArchiveMode.Create, true))
            {
                // Both files go to the archive root under their own names; a missing one is
                // skipped.
                AddFileToZip(changesPath.FilePath, zip);
                AddFileToZip(scrollmapPath.FilePath, zip);

                // Returning here disposes the archive and memory stream before anything is written
                // to savePath.
                if (!File.Exists((string)left.FilePath) || !File.Exists((string)right.FilePath))
                {
                    return false;
                }

                AddFileToZip(@"left/original.pdf", (string)left.FilePath, zip);
                AddFileToZip(@"right/original.pdf", (string)right.FilePath, zip);
            }

            // FileMode.Create overwrites an existing file. The stream is rewound because writing
            // the archive left its position at the end.
            using var fileStream = new FileStream(savePath, FileMode.Create);
            memStream.Seek(0, SeekOrigin.Begin);
            memStream.CopyTo(fileStream);

            return true;
        }

        /// <summary>
        /// Builds preparation arguments from the given input, the context's output type, id and
        /// session id, and that input's password.
        /// </summary>
        private DocumentPreparationResultAsync Run(Dms.InputFile.IInputFile left)
        {
            var args = new DocumentPreparationArgs(left, _comparisonWindowContext.Context.OutputType,
                _comparisonWindowContext.Context.Id, _comparisonWindowContext.Context.CompareSelectorSessionId,
                _inputPasswordProvider.Get(left));

            return _documentPreparationService.Run(args);
        }

        /// <summary>
        /// Output types other than Redline and Lornetec write nothing and raise no error.
        /// </summary>
        public void SaveAs(string savePath, ComparisonOutput outputType = ComparisonOutput.Lornetec)
        {
            switch (outputType)
            {
                case ComparisonOutput.Redline:
                    SaveRedlineProject(savePath);
                    break;
                case ComparisonOutput.Lornetec:
                    SaveLornetecSbsProject(savePath);
                    break;
            }
        }

        /// <summary>
        /// The "original" entries hold the local copies of the compared inputs (the input itself
        /// for a local file, the cached copy for a DMS file), which the launcher reopens as inputs.
        /// </summary>
        private void SaveRedlineProject(string savePath)
        {
            // Both resolved local paths are assumed non-null; the null-forgiving operator only
            // silences the compiler.
            FilePath leftOriginalInput = new FilePath(ExportInputLocalPathResolver.Resolve(_comparisonWindowContext.Context.LeftInput, _comparisonWindowContext.Context.Left)!);
            FilePath rightOriginalInput = new FilePath(ExportInputLocalPathResolver.Resolve(_comparisonWindowContext.Context.RightInput, _comparisonWindowContext.Context.Right)!);

            var tempFilesSet = _comparisonWindowContext.RedlineTempFilesSet.AssertNotNull();
            var leftInput = _comparisonWindowContext.Context.Left;
            var rightInput = _comparisonWindowContext.Context.Right;
            var redlineDocxFile = tempFilesSet.RedlineDocxFile;
            var redlinePdfFile =  tempFilesSet.RedlinePdfFile;
            var revisionFile = tempFilesSet.RevisionFile;
            var changesPath = tempFilesSet.Changelist;
            var redlineChangedPagesPdfFile = tempFilesSet.RedlineChangedPagesPdfFile;

            // The prepared files are recorded under left/ and right/ with the inputs' original
            // names, for example left/contract.docx for an input named contract.docx. The local
            // copies go under original/left and original/right. The changes, revision and PDF
            // files are recorded by bare name, since the root-level AddFileToZip stores them under
            // that name.
            var index = new ProjectIndex
            {
                OutputType = ComparisonOutput.Redline.ToDto(),
                Version = VersionProvider.CurrentVersion.ToNormalizedString(),
                OldFile = Path.Combine("left", _comparisonWindowContext.Context.LeftInput.OriginalFileName.ToString()),
                NewFile = Path.Combine("right", _comparisonWindowContext.Context.RightInput.OriginalFileName.ToString()),
                OldOriginalFile = Path.Combine("original", "left", leftOriginalInput.Name.ToString()),
                NewOriginalFile = Path.Combine("original", "right", rightOriginalInput.Name.ToString()),
                RevisionDocxFilePath = revisionFile.FilePath.Name.ToString(),
                ComparisonJson = changesPath.FilePath.Name.ToString(),
                RedlinePdfFilePath = redlinePdfFile?.FilePath.Name.ToString(),
                RedlineChangedPagesPdfFilePath = redlineChangedPagesPdfFile?.FilePath.Name.ToString()
            };
    
            var json = index.ToJson();
            
            using var memStream = new MemoryStream();

            using (ZipArchive zip = new ZipArchive(memStream, ZipArchiveMode.Create, true))
            {
                AddFileToZip(changesPath.FilePath, zip);
                // Optional outputs that are null or missing are skipped, but the index may still
                // name them.
                AddFileToZip(redlineDocxFile?.FilePath, zip);
                AddFileToZip(redlinePdfFile?.FilePath, zip);
                AddFileToZip(revisionFile?.FilePath, zip);

                // Named entries use the overload that throws on failure, so the save stops before
                // savePath is opened.
                AddFileToZip(index.OldFile, (string)leftInput.FilePath, zip);
                AddFileToZip(index.NewFile, (string)rightInput.FilePath, zip);

                AddFileToZip(index.OldOriginalFile, (string)leftOriginalInput, zip);
                AddFileToZip(index.NewOriginalFile, (string)rightOriginalInput, zip);

                // index.json is added last, after every file it lists.
                using var jsonStream = CreateJsonToBytes(json);
                using (var filePath = zip.CreateEntry("index.json").Open())
                {
                    jsonStream.CopyTo(filePath);
                }
            }

            using var fileStream = new FileStream(savePath, FileMode.Create);
            memStream.Seek(0, SeekOrigin.Begin);
            memStream.CopyTo(fileStream);
        }

        /// <summary>
        /// Records fixed changes and scroll map names in the index, while the entries take the temp
        /// files' own names; the launcher looks them up under the recorded names.
        /// </summary>
        private void SaveLornetecSbsProject(string savePath)
        {
            var outputTempFilesSet = _comparisonWindowContext.TempFilesSet.AssertNotNull();
            var changesPath = outputTempFilesSet.Changelist;
            var scrollmapPath = outputTempFilesSet.Scrollmap;

            var left = _comparisonWindowContext.Context.Left;
            var right = _comparisonWindowContext.Context.Right;

            var index = new ProjectIndex
            {
                OutputType = ComparisonOutput.Lornetec.ToDto(),
                Version = VersionProvider.CurrentVersion.ToNormalizedString(),
                Changes = "changes.json",
                Scrollmap = "scrollmap.json",
                OldFile = Path.Combine("left", left.FilePath.Name.ToString()),
                NewFile = Path.Combine("right", right.FilePath.Name.ToString()),
            };

            var json = index.ToJson();

            using var memStream = new MemoryStream();

            using (ZipArchive zip = new ZipArchive(memStream, ZipArchiveMode.Create, true))
            {
                AddFileToZip(changesPath.FilePath, zip);
                AddFileToZip(scrollmapPath.FilePath, zip);

                AddFileToZip(index.OldFile, (string)left.FilePath, zip);
                AddFileToZip(index.NewFile, (string)right.FilePath, zip);

                using var jsonStream = CreateJsonToBytes(json);
                using (var filePath = zip.CreateEntry("index.json").Open())
                {
                    jsonStream.CopyTo(filePath);
                }
            }

            using var fileStream = new FileStream(savePath, FileMode.Create);
            memStream.Seek(0, SeekOrigin.Begin);
            memStream.CopyTo(fileStream);
        }

        /// <summary>
        /// Copies one file into an entry with the given name. FileShare.ReadWrite lets it read
        /// files that others hold open for writing, and any failure propagates to the caller.
        /// </summary>
        private static void AddFileToZip(string zipFileName, string fileName, ZipArchive zip)
        {
            using var streamEntry = zip.CreateEntry(zipFileName).Open();
            using var streamFile = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            streamFile.CopyTo(streamEntry);
        }

        /// <summary>
        /// Adds a file at the archive root under its own name. Null and missing paths are skipped,
        /// and copy errors are logged as warnings so packing goes on with the next file.
        /// </summary>
        private static void AddFileToZip(FilePath? path, ZipArchive zip)
        {
            if (path is null)
            {
                return;
            }

            var fileName = path.Name;
            try
            {
                if (path.Exists)
                {
                    using (var entry = zip.CreateEntry(fileName.ToString()).Open())
                    using (var fileStream = File.Open((string)path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        fileStream.CopyTo(entry);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn($"Problem with packing {fileName}.", e);
            }
        }

        /// <summary>
        /// UTF-8 keeps non-ASCII characters in file names, so such names still match
        /// their entries.
        /// </summary>
        private static MemoryStream CreateJsonToBytes(string bytes)
            => new MemoryStream(new System.Text.UTF8Encoding(false).GetBytes(bytes));
    }
}
