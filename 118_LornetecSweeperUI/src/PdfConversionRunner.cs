/*
 * Converts a document to PDF in two ways. RunAsync takes base64 content and returns the PDF as
 * base64. RunToTempFileAsync reads a registered artefact's file, writes the PDF to a temp file and
 * registers it as a derived artefact. Both hand the raw bytes to ConvertFromBytesAsync, which runs
 * PdfConversionEngine.Convert on the thread pool and maps its issues to DTOs. Conversion failures
 * are not thrown: they come back as an EngineError issue in the response, and the temp-file path
 * also records each outcome in the session journal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Files;

using ILog = log4net.ILog;

namespace Lornetec.Sweeper.UI
{
    /// <summary>
    /// Runs document → PDF conversion with the borrowed <see cref="IDocumentToPdfConverter"/>.
    /// </summary>
    public sealed class PdfConversionRunner
    {
        /// <summary>
        /// Logger named after the declaring type, shared by all instances.
        /// </summary>
        static readonly ILog Log = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);
        /// <summary>
        /// Engine converter passed into every PdfConversionEngine.Convert call made by this runner.
        /// </summary>
        readonly IDocumentToPdfConverter converter_;
        /// <summary>
        /// Resolves source handles, registers converted output as derived artefacts and abandons
        /// the source once that succeeds.
        /// </summary>
        readonly ArtefactRegistry artefactRegistry_;
        /// <summary>
        /// Receives Converted activity records from RunToTempFileAsync only; RunAsync writes
        /// nothing here.
        /// </summary>
        readonly SessionActivityJournal journal_;

        public PdfConversionRunner(IDocumentToPdfConverter converter,
            ArtefactRegistry artefactRegistry, SessionActivityJournal journal)
        {
            converter_ = converter;
            artefactRegistry_ = artefactRegistry;
            journal_ = journal;
        }

        public async Task<MetadataConvertToPdfResponse> RunAsync(MetadataConvertToPdfRequest request,
            IProgress<EngineProgress>? progress = null)
        {
            try
            {
                // Invalid base64 throws FormatException here, which the catch below turns into an
                // EngineError issue rather than propagating.
                var bytes = Convert.FromBase64String(request.Content);
                var (stream, fileName, issues) = await ConvertFromBytesAsync(bytes, request.Path,
                    request.Passwords, progress).ConfigureAwait(false);
                // Discard-named using ties the engine's output stream to this scope, so it is
                // disposed after the copy even if copying throws.
                using var _ = stream;

                // Buffer is presized to the output length; CopyTo reads from the stream's current
                // position onward.
                using var ms = new MemoryStream((int) stream.Length);
                stream.CopyTo(ms);

                return new MetadataConvertToPdfResponse
                {
                    Content    = Convert.ToBase64String(ms.ToArray()),
                    OutputPath = fileName.ToString(),
                    Issues     = issues,
                };
            }
            catch (Exception e)
            {
                // Decoding, conversion and copy failures all end here: the response carries empty
                // Content and OutputPath and one EngineError issue tagged with the request path.
                Log.Error($"Convert to PDF failed for {request.Path}", e);
                return new MetadataConvertToPdfResponse
                {
                    Content    = "",
                    OutputPath = "",
                    Issues     = new List<IssueDto> { IssueDto.From(new[] { request.Path }, EIssueKind.EngineError, e.Message) },
                };
            }
        }

        Task<(Stream stream, FileName output, List<IssueDto> issues)> ConvertFromBytesAsync(byte[] bytes,
            string originalPath, PasswordResolverDto? passwordsDto, IProgress<EngineProgress>? progress)
        {
            // Wrapped before the thread hop and disposed inside the task right after Convert
            // returns, so the engine must be done reading its input by then.
            var ms = new MemoryStream(bytes);

            // A missing password DTO, or one that yields no resolver, falls back to
            // NullPasswordResolver.Instance, so the engine never gets a null resolver.
            IPasswordResolver passwords = passwordsDto?.ToPasswordResolver() ?? NullPasswordResolver.Instance;

            // The synchronous engine call runs on the thread pool; any exception it throws
            // surfaces when the caller awaits the returned task.
            return Task.Run(() =>
            {
                using var _ = ms;
                var (stream, name, items) = PdfConversionEngine.Convert(
                    converter_, passwords, progress, (FilePath) originalPath, ms);
                // Engine items become transport DTOs and are materialised with ToList before the
                // task completes.
                return (stream, name, items.Select(i => i.ToDto()).ToList());
            });
        }
        /// <summary>
        /// Temp-file sibling of <see cref="RunAsync"/>: reads the registered source artefact, writes the
        /// converted PDF to a temp file and registers it with the <see cref="ArtefactRegistry"/>. On
        /// success the source artefact is abandoned.
        /// </summary>
        public async Task<ConvertToPdfResponse> RunToTempFileAsync(ConvertToPdfRequest request,
            IProgress<EngineProgress>? progress = null)
        {
            ExportTarget source;
            try
            {
                // Resolve takes a batch, so a one-element array yields the single target; only
                // UnknownArtefactException, meaning a stale handle, is handled here.
                source = artefactRegistry_.Resolve(new[] { request.Handle })[0];
            }
            catch (UnknownArtefactException ex)
            {
                Log.Warn($"Convert to PDF: stale handle {ex.Handle}");
                // No source was resolved, so the failure record has no FileName and the response
                // issue lists no paths.
                journal_.Append(new ActivityRecordDto
                {
                    Kind    = EActivityKind.Converted,
                    Handles = new List<string> { request.Handle.ToString() },
                    Status  = EActivityStatus.Failed,
                    Reason  = "Source artefact has expired. Please re-clean and try again.",
                });
                return new ConvertToPdfResponse
                {
                    Handle = ArtefactHandle.None,
                    OutputPath = "",
                    Issues = new List<IssueDto> { IssueDto.From(Array.Empty<string>(), EIssueKind.EngineError,
                        "Source artefact has expired. Please re-clean and try again.") },
                };
            }

            // The export name, not the on-disk source path, is used so issues and journal entries
            // show the user-facing name and the engine receives it as the original path.
            var originalPath = source.ExportName.ToString();

            try
            {
                // Source is the artefact's on-disk file; it is read fully into memory before
                // conversion.
                var bytes = System.IO.File.ReadAllBytes((string) source.Source);
                var (stream, fileName, issues) = await ConvertFromBytesAsync(bytes, originalPath,
                    request.Passwords, progress).ConfigureAwait(false);

                TempFile temp;
                using (var _ = stream)
                {
                    // Copy into a memory buffer when the engine handed back something other than
                    // a MemoryStream.
                    using var ms = stream as MemoryStream ?? StreamToMemory(stream);
                    // The TempFile holding the written PDF is passed to the registry below
                    // together with its path.
                    temp = TempFileFactory.Default.FromStream(fileName, ms);
                }

                // Registered as Converted with the source handle as parent; the returned handle is
                // what the caller gets back.
                var handle = artefactRegistry_.RegisterDerived(temp.FilePath, fileName, temp,
                    request.Handle, EArtefactKind.Converted);

                // The success record lists the new handle, with the source handle as related, plus
                // input and output file names.
                journal_.Append(new ActivityRecordDto
                {
                    Kind           = EActivityKind.Converted,
                    Handles        = new List<string> { handle.ToString() },
                    RelatedHandles = new List<string> { request.Handle.ToString() },
                    FileName       = originalPath,
                    OutputFileName = fileName.ToString(),
                    Status         = EActivityStatus.Success,
                });

                // Once the PDF is safely in the registry, drop the source handle.
                artefactRegistry_.Abandon(request.Handle);

                return new ConvertToPdfResponse
                {
                    Handle     = handle,
                    OutputPath = fileName.ToString(),
                    Issues     = issues,
                };
            }
            catch (Exception e)
            {
                // If reading, converting, writing or registering throws, Abandon is never reached,
                // so the source handle stays registered; the failure is journaled against that
                // source handle.
                Log.Error($"Convert to PDF (temp-file path) failed for {originalPath}", e);
                journal_.Append(new ActivityRecordDto
                {
                    Kind     = EActivityKind.Converted,
                    Handles  = new List<string> { request.Handle.ToString() },
                    FileName = originalPath,
                    Status   = EActivityStatus.Failed,
                    Reason   = e.Message,
                });
                return new ConvertToPdfResponse
                {
                    Handle     = ArtefactHandle.None,
                    OutputPath = "",
                    Issues     = new List<IssueDto> { IssueDto.From(new[] { originalPath }, EIssueKind.EngineError, e.Message) },
                };
            }
        }

        /// <summary>
        /// Copies from the source's current position to its end, then rewinds so the temp-file
        /// writer reads from the start.
        /// </summary>
        static MemoryStream StreamToMemory(Stream source)
        {
            var ms = new MemoryStream();
            source.CopyTo(ms);
            ms.Position = 0;
            return ms;
        }
    }
}
