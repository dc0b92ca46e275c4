/*
 * Builds a Markdown redline for a comparison and returns the path of the file it writes.
 * GenerateAsync first runs CanGenerate as a gate. It then derives a title from the two display
 * names, has the injected content builder render the body, puts a preamble in front and writes the
 * text to a temp file. CanGenerate accepts only requests for the AI-ready redline artifact whose
 * comparison has an id. Exceptions other than InvalidOperationException are logged and wrapped in
 * one, so callers handle a single exception type.
 */
using System.IO;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.Exporters.FileGeneration
{
    /// <summary>
    /// File generator for creating AI-ready redline documents in Markdown format.
    /// </summary>
    public class AiReadyRedlineGenerator : IFileGenerator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AiReadyRedlineGenerator));

        /// <summary>
        /// Supplies the temp path the Markdown is written to; the generator only writes the file
        /// and returns its path.
        /// </summary>
        private readonly ITempFileFactory _tempFileFactory;
        /// <summary>
        /// Renders the Markdown body only; the preamble is built separately and put in front of it
        /// in GenerateAsync.
        /// </summary>
        private readonly IAiRedlineContentBuilder _contentBuilder;

        public AiReadyRedlineGenerator(
            ITempFileFactory tempFileFactory,
            IAiRedlineContentBuilder contentBuilder)
        {
            _tempFileFactory = tempFileFactory;
            _contentBuilder = contentBuilder;
        }

        public string GeneratorName => "AI-Ready Redline Generator";

        /// <summary>
        /// A new set is built on every read, so a caller that changes the returned set does not
        /// affect later CanGenerate checks.
        /// </summary>
        public ISet<ArtifactIdentifiers> CanProduce => new HashSet<ArtifactIdentifiers>
        {
            ArtifactIdentifiers.AiReadyRedline
        };

        /// <summary>
        /// Each failed check logs its reason at debug level and returns false rather than throwing.
        /// Any exception raised while checking is logged as an error and also yields false.
        /// </summary>
        public bool CanGenerate(FileGenerationRequest request)
        {
            try
            {
                if (request == null)
                {
                    Log.Debug("AiReadyRedlineGenerator.CanGenerate: Request is null");
                    return false;
                }

                if (!CanProduce.Contains(request.RequestedFileType))
                {
                    Log.Debug(
                        $"AiReadyRedlineGenerator.CanGenerate: Cannot produce '{request.RequestedFileType}'");
                    return false;
                }

                if (request.Comparison == null)
                {
                    Log.Debug("AiReadyRedlineGenerator.CanGenerate: Comparison is null");
                    return false;
                }

                // The comparison id is the last requirement, which lets GenerateAsync pass it with
                // the null-forgiving operator.
                var hasComparisonId = request.Comparison.ComparisonId != null;
                Log.Debug($"AiReadyRedlineGenerator.CanGenerate: hasComparisonId={hasComparisonId}");

                return hasComparisonId;
            }
            catch (Exception ex)
            {
                Log.Error($"AiReadyRedlineGenerator.CanGenerate failed: {ex.Message}", ex);
                return false;
            }
        }

        public async Task<FilePath> GenerateAsync(FileGenerationRequest request)
        {
            // Uses the same checks as CanGenerate, so a rejected request never reaches the content
            // builder or the file system.
            if (!CanGenerate(request))
            {
                throw new InvalidOperationException(
                    $"Cannot generate {request.RequestedFileType} with available inputs");
            }

            Log.Info("Generating AI-Ready Redline in Markdown format");

            try
            {
                var includeAllChanges = request.Options.IncludeAllChanges;
                // Both display names are passed as null when the comparison or the name is
                // missing, rather than throwing.
                var title = Lornetec.ComparisonData.Reporting.AiRedlineTitle.Determine(
                    request.Comparison?.OriginalDisplayName?.ToString(),
                    request.Comparison?.RevisedDisplayName?.ToString(),
                    500);

                var generatedContent = await _contentBuilder.GenerateContentAsync(
                    request.Comparison.ComparisonId!,
                    includeAllChanges,
                    title,
                    ChangeListIdealData.RawChangeList(request),
                    ChangeListIdealData.DataFormat(request)).ConfigureAwait(false);

                // Null or empty content counts as failure, so an empty redline file is never
                // written.
                if (string.IsNullOrEmpty(generatedContent))
                {
                    throw new InvalidOperationException("Native AI-redline generation produced empty content");
                }

                var preamble = BuildPreamble(request);
                var content = preamble + generatedContent;

                var tempOutputFile = _tempFileFactory.FromFileName("ai-ready-redline.md");
                // The text is written as UTF-8 without a byte order mark.
                File.WriteAllText(tempOutputFile.FilePath, content, IoTools.Utf8NoBomLenient);

                Log.Info($"Successfully generated AI-Ready Redline: {tempOutputFile.FilePath}");
                return tempOutputFile.FilePath;
            }
            catch (InvalidOperationException)
            {
                // Passes the gate failure and the empty-content error through unchanged, so they
                // are not wrapped a second time by the general handler below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as from the builder or the file write, is logged and
                // rethrown as InvalidOperationException with the original kept as the inner
                // exception.
                Log.Error($"Failed to generate AI-Ready Redline: {ex.Message}", ex);
                throw new InvalidOperationException(
                    $"Failed to generate AI-Ready Redline: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The scope label comes from the same IncludeAllChanges option that GenerateAsync gives
        /// the builder, so preamble and body reflect one setting. The timestamp is taken at call
        /// time in UTC, so the preamble differs between runs.
        /// </summary>
        internal static string BuildPreamble(FileGenerationRequest request)
        {
            return Lornetec.ComparisonData.Reporting.AiRedlinePreamble.Build(
                request.Comparison?.OriginalDisplayName?.ToString(),
                request.Comparison?.RevisedDisplayName?.ToString(),
                Lornetec.ComparisonData.Reporting.AiRedlinePreamble.ScopeLabel(
                    request.Options.IncludeAllChanges),
                DateTime.UtcNow);
        }
    }
}
