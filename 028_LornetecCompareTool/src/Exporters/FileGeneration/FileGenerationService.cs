using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Lornetec.CompareTool.Core;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters.FileGeneration
{
    /// <summary>
    /// Service that orchestrates file generation by finding capable generators
    /// and delegating to them.
    /// </summary>
    public class FileGenerationService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FileGenerationService));

        private readonly IEnumerable<IFileGenerator> _generators;

        public FileGenerationService(IEnumerable<IFileGenerator> generators)
        {
            _generators = generators;
        }

        /// <summary>
        /// Generates a file based on the provided request.
        /// Finds the first generator that can handle the request and delegates to it.
        /// </summary>
        /// <param name="request">File generation request</param>
        /// <returns>Path to generated file, or null if no generator could handle the request</returns>
        public async Task<FilePath?> GenerateFileAsync(FileGenerationRequest request)
        {
            Log.Info($"===== FILE GENERATION REQUEST =====");
            Log.Info($"Requested File Type: {request.RequestedFileType}");
            Log.Info($"Target Format: {request.TargetFormat}");
            Log.Info($"Available generators: [{string.Join(", ", _generators.Select(g => g.GeneratorName))}]");

            // Log all generators and what they can produce
            foreach (var g in _generators)
            {
                Log.Info($"{g.GeneratorName}: Can produce [{string.Join(", ", g.CanProduce.Select(a => a.ToStringValue()))}]");
            }

            // Find the first generator that can produce what we want
            IFileGenerator? selectedGenerator = null;

            try
            {
                Log.Info($"Finding generator for '{request.RequestedFileType}'...");
                // The list is materialised because it is tested for emptiness, counted and
                // iterated below, and _generators may be a lazy enumerable.
                var capableGenerators = _generators
                    .Where(g => g.CanProduce.Contains(request.RequestedFileType))
                    .ToList();

                if (!capableGenerators.Any())
                {
                    Log.Warn($"❌ No generators can produce '{request.RequestedFileType}'");
                    Log.Info($"Available capabilities: {string.Join(", ", _generators.SelectMany(g => g.CanProduce).Select(a => a.ToStringValue()).Distinct())}");
                    return null;
                }

                Log.Info($"Found {capableGenerators.Count} capable generator(s): [{string.Join(", ", capableGenerators.Select(g => g.GeneratorName))}]");

                // Check detailed requirements for each candidate
                foreach (var generator in capableGenerators)
                {
                    Log.Info($"Checking detailed requirements for {generator.GeneratorName}...");
                    try
                    {
                        // CanGenerate is guarded per generator so that one throwing candidate only
                        // drops that candidate, and the search continues with later ones.
                        var canGenerate = generator.CanGenerate(request);
                        Log.Info($"{generator.GeneratorName}.CanGenerate returned: {canGenerate}");

                        if (canGenerate)
                        {
                            // Registration order decides which generator wins: the first one whose
                            // detailed check passes is used, even if later generators could also
                            // produce the file.
                            selectedGenerator = generator;
                            Log.Info($"✅ Selected generator: {generator.GeneratorName}");
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Exception in {generator.GeneratorName}.CanGenerate for {request.RequestedFileType}: {ex.Message}", ex);
                    }
                }

                if (selectedGenerator == null)
                {
                    Log.Warn($"No generator found for {request.RequestedFileType}");
                    return null;
                }

                Log.Info($"Using {selectedGenerator.GeneratorName} to generate {request.RequestedFileType}");
            }
            catch (Exception ex)
            {
                Log.Error($"Exception while searching for generator for {request.RequestedFileType}: {ex.Message}", ex);
                return null;
            }

            // Generation runs outside the selection try block, so a failure here is logged against
            // the chosen generator. It still yields null and is never propagated to the caller.
            try
            {
                var resultPath = await selectedGenerator.GenerateAsync(request);
                Log.Info($"Successfully generated {request.RequestedFileType}: {resultPath}");
                return resultPath;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to generate {request.RequestedFileType} using {selectedGenerator.GeneratorName}: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// Checks if any generator can handle the given request.
        /// </summary>
        /// <param name="request">File generation request</param>
        /// <returns>True if a generator can handle the request, false otherwise</returns>
        public bool CanGenerate(FileGenerationRequest request)
        {
            // Unlike GenerateFileAsync, this method does not catch exceptions, so a throwing
            // CanGenerate reaches the caller. Any returns at the first capable generator.
            return _generators
                .Where(g => g.CanProduce.Contains(request.RequestedFileType))
                .Any(g => g.CanGenerate(request));
        }

        /// <summary>
        /// Gets all generators that can handle a specific artifact identifier and request.
        /// </summary>
        /// <param name="request">File generation request</param>
        /// <returns>List of capable generators</returns>
        public IEnumerable<IFileGenerator> GetCapableGenerators(FileGenerationRequest request)
        {
            // The result is lazy, so CanGenerate is run again each time the caller enumerates it.
            return _generators
                .Where(g => g.CanProduce.Contains(request.RequestedFileType))
                .Where(g => g.CanGenerate(request));
        }

        /// <summary>
        /// Gets all file types that can be generated by any registered generator.
        /// </summary>
        /// <returns>Collection of supported artifact identifiers</returns>
        public IEnumerable<string> GetAllSupportedArtifacts()
        {
            // Artifacts produced by more than one generator are listed once, sorted by their
            // string value.
            return _generators.SelectMany(g => g.CanProduce).Select(a => a.ToStringValue()).Distinct().OrderBy(x => x);
        }
    }
}
