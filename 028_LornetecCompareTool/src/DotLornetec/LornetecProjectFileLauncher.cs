/*
 * Reopens a saved .lornetec project and hands it to the matching display post-processor. The path
 * comes from an open dialog run through the dispatcher, or from the caller. The zip is extracted
 * into a working folder and its index.json is read into a ProjectIndex. The index's output type
 * then selects how the comparison context and response are rebuilt from the extracted files:
 * side-by-side through HandleSbsProject, or redline through OpenRedline. Each path taken from the
 * index goes through EntryPath, which rejects entries that resolve outside the working folder.
 * Failures are logged and published to ExceptionsPubSub, and the caller gets false instead of an
 * exception.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using log4net;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.CompareTool.Profiles;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Local;
using Lornetec.Json;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.ExceptionHandling;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;

namespace Lornetec.CompareTool.DotLornetec
{
    public class LornetecProjectFileLauncher
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LornetecProjectFileLauncher));
        /// <summary>
        /// Runs on rebuilt side-by-side results, when the index output type maps to
        /// ComparisonOutput.Lornetec.
        /// </summary>
        private readonly IPostProcessor<SideBySidePdfComparisonResult> _postProcessor;
        /// <summary>
        /// Used only to show the open-file dialog through its Run callback.
        /// </summary>
        private readonly IDispatcherWrapper _dispatcherWrapper;

        /// <summary>
        /// Runs on rebuilt results when the index output type maps to ComparisonOutput.Redline.
        /// </summary>
        private readonly IPostProcessor<DocxRedlineComparisonResult> _redlineComparisonPostProcessor;
        /// <summary>
        /// Its default profile becomes the redline profile in the rebuilt redline context.
        /// </summary>
        private readonly IRedlineProfilesService _redlineProfilesService;

        public LornetecProjectFileLauncher(IPostProcessor<SideBySidePdfComparisonResult> postProcessor, IDispatcherWrapper dispatcherWrapper, IPostProcessor<DocxRedlineComparisonResult> redlineComparisonPostProcessor, IRedlineProfilesService redlineProfilesService)
        {
            _postProcessor = postProcessor;
            _dispatcherWrapper = dispatcherWrapper;
            _redlineComparisonPostProcessor = redlineComparisonPostProcessor;
            _redlineProfilesService = redlineProfilesService;
        }

        /// <summary>
        /// Returns false without touching any folder when the dialog is cancelled, fails or yields
        /// a blank path.
        /// </summary>
        public bool Open(string? workingDir = null)
        {
            var filePath = OpenProjectFileDialog();
            return !String.IsNullOrWhiteSpace(filePath) && OpenProjectFile(filePath, (Directory)workingDir);
        }

        /// <summary>
        /// Returns true once the post-processor for a side-by-side or redline project has run;
        /// false for other output types or when opening fails.
        /// </summary>
        public bool OpenProjectFile(string sourceFilePath, Directory? workingDir = null)
        {
            try
            {
                // With no folder given, a new temp directory is used. ZipFile.ExtractToDirectory
                // throws if an extracted file already exists, so a reused folder must not already
                // hold the project's files.
                workingDir ??= TempFileFactory.Default.GetNewTempDirectory();
                ZipFile.ExtractToDirectory(sourceFilePath, (string)workingDir);
                var indexFile = workingDir / @"index.json";
                // A missing or unreadable index.json throws here and ends up in the catch below.
                ProjectIndex index = File.ReadAllText((string)indexFile).FromJson<ProjectIndex>();
                var outputType = index.OutputType.ToComparisonOutput();
                // Only Lornetec and Redline outputs are reopened. Any other output type returns
                // false without running a post-processor or logging, and the extracted files stay
                // in the working folder.
                switch (outputType)
                {
                    case ComparisonOutput.Lornetec:
                        var sbsProject = HandleSbsProject(workingDir, index);
                        var sbsResult = new SideBySidePdfComparisonResult(sbsProject.Context, sbsProject.Response);
                        _postProcessor.Run(sbsResult);
                        break;
                    case ComparisonOutput.Redline:
                        var redlineProject = OpenRedline(workingDir, index);
                        // Only the context and the docx response reach the result; the eight
                        // trailing arguments are null.
                        var redlineResult = new DocxRedlineComparisonResult(redlineProject.Context, redlineProject.Response,
                            null, null, null, null, null, null, null, null);
                        _redlineComparisonPostProcessor.Run(redlineResult);
                        break;
                    default:
                        return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception from extraction, parsing, EntryPath or a post-processor is logged
                // and published, and the method then returns false.
                Log.Error("Unable to open project file.", e);
                ExceptionsPubSub.Instance.RequestHandling(e);
            }

            return false;
        }

        private RedlineProjectOpened OpenRedline(Directory workingDir, ProjectIndex index)
        {
            // Every index path is first checked by EntryPath and then joined to the working
            // folder. A project without a redline PDF path fails at AssertNotNull and lands in the
            // caller's catch.
            var revisionFilePath = workingDir / EntryPath(workingDir, index.RevisionDocxFilePath);
            var redlinePdfFile = workingDir / EntryPath(workingDir, index.RedlinePdfFilePath.AssertNotNull());
            TempFile.From(workingDir / EntryPath(workingDir, index.OldFile));
            // The left input is the original copy from original/left, not the prepared copy from
            // left/.
            var originalLeft = workingDir / EntryPath(workingDir, index.OldOriginalFile);
            TempFile.From(originalLeft);
            var leftOriginalInput = new LocalInputFile((string)originalLeft);
            TempFile.From(workingDir / EntryPath(workingDir, index.NewFile));
            var originalRight = workingDir / EntryPath(workingDir, index.NewOriginalFile);
            TempFile.From(originalRight);
            var rightInput = new LocalInputFile((string)originalRight);
            // The right side carries the extracted prepared copy, since the context reads the
            // right file's metadata for the profile's default author.
            ICompareFile? passwordFile = new ValidatedFileWithMetadata(workingDir / EntryPath(workingDir, index.NewFile), new());

            // The context is built from the left original, the prepared right copy as the password
            // file, and the right original.
            var context = new PreprocessedComparisonContext(null, leftOriginalInput,
                passwordFile, rightInput,
                new ComparisonLaunchSettings(new CompareSelectorSessionId("open-" + GuidExtensions.Identifier(4)),
                    _redlineProfilesService.GetDefaultProfile().ToRedlineProfile(),
                    new CompareDescriptor(ComparisonOutput.Redline, ExporterId.None), false,
                    OcrUiOption.No, null, false, false,
                    false, true, true, WordOpenMode.Reviewing));

            // The response carries only the revision docx path from the index; both ids are fixed
            // values rather than ones from a real run.
            var resp = new DocxCompareResponse(requestId: "null", ComparisonId.Null)
            {
                RevisionDocxFilePath = revisionFilePath // get from json
            };

            // The redline PDF from the project is marked as a preview.
            var viewerResp = new DocxViewerPdfResponse(RequestId: "null", ComparisonId.Null)
            {
                ViewerPdfFilePath = redlinePdfFile,
                IsPreview = true
            };

            return new RedlineProjectOpened(context, resp, viewerResp);
        }

        /// <summary>
        /// For side-by-side projects the inputs are the left/ and right/ entries, with no password
        /// file and an empty RedlineProfile. The changes and scroll map paths from the index go
        /// into the response, and the method needs no instance services.
        /// </summary>
        private static SbsProjectOpened HandleSbsProject(Directory dir, ProjectIndex index)
        {
            var leftOriginalTempFile = dir / EntryPath(dir, index.OldFile);
            TempFile.From(leftOriginalTempFile);
            var leftInput = new LocalInputFile((string)leftOriginalTempFile);

            var rightOriginalTempFile = dir / EntryPath(dir, index.NewFile);
            TempFile.From(rightOriginalTempFile);
            var rightInput = new LocalInputFile((string)rightOriginalTempFile);
            ICompareFile? passwordFile = null;

            var scrollMapPath = dir / EntryPath(dir, index.Scrollmap);
            var changesPath = dir / EntryPath(dir, index.Changes);

            var context = new PreprocessedComparisonContext(null, leftInput, passwordFile, rightInput,
                new ComparisonLaunchSettings(new CompareSelectorSessionId("open-" + GuidExtensions.Identifier(4)), new RedlineProfile(),
                    new CompareDescriptor(ComparisonOutput.Lornetec, ExporterId.None), false,
                    OcrUiOption.No, null, false, false,
                    false, true, true, WordOpenMode.Reviewing));

            var resp = new PdfCompareResponse(requestId: "null", ComparisonId.Null)
            {
                ChangesPath = changesPath,
                ScrollMapPath = scrollMapPath,
            };

            return new SbsProjectOpened(context, resp);
        }

        /// <summary>
        /// Returns the relative path unchanged after checking that it resolves inside dir, and
        /// returns null when the path is null. For example, with dir C:\w, "left\a.pdf" resolves to
        /// C:\w\left\a.pdf and passes, while "..\x.pdf" resolves to C:\x.pdf and throws
        /// InvalidDataException. An absolute path is checked the same way, because Path.Combine
        /// returns it as is.
        /// </summary>
        private static string? EntryPath(Directory dir, string? relativePath)
        {
            if (relativePath is null)
            {
                return null;
            }

            var root = Path.GetFullPath((string)dir);
            // The trailing separator keeps a sibling such as C:\w2\f from matching the prefix
            // C:\w.
            if (!Path.EndsInDirectorySeparator(root))
            {
                root += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(Path.Combine(root, relativePath));
            // The prefix check ignores case, matching Windows path comparison.
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"Project entry '{relativePath}' lies outside the project folder.");
            }

            return relativePath;
        }

        /// <summary>
        /// Shows the dialog inside the dispatcher callback and reads the captured flag and path
        /// after Run returns. Returns null when the dialog is cancelled or an exception is thrown.
        /// </summary>
        private string? OpenProjectFileDialog()
        {
            try
            {
                bool isRunned = false;
                string path = string.Empty;
                _dispatcherWrapper.Run(() =>
                {
                    using (OpenFileDialog openFileDialog = new OpenFileDialog())
                    {
                        openFileDialog.Filter = "lornetec files (*.lornetec)|*.lornetec";
                        openFileDialog.FilterIndex = 2;
                        // RestoreDirectory puts the process's current directory back after the
                        // dialog closes.
                        openFileDialog.RestoreDirectory = true;

                        isRunned = openFileDialog.ShowDialog() == DialogResult.OK;
                        if (isRunned)
                        {
                            path = openFileDialog.FileName;
                        }
                    }
                });

                if (isRunned)
                {
                    return path;
                }
            }
            catch (Exception e)
            {
                // The exception is published instead of thrown, so Open sees null and returns
                // false.
                ExceptionsPubSub.Instance.RequestHandling(e);
            }

            return null;
        }
    }
}
