using Lornetec.CompareTool.Core;
using Lornetec.Utilities.NetStandard.Files;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.Exporters.FileGeneration;

/// <summary>
/// Defines a contract for services that generate specific derived files for an export.
/// </summary>
public interface IFileGenerator
{
    /// <summary>
    /// Name of the generator for tracking purposes.
    /// </summary>
    string GeneratorName { get; }
    
    /// <summary>
    /// Gets set of artifact keys this generator can produce.
    /// </summary>
    ISet<ArtifactIdentifiers> CanProduce { get; }
    
    /// <summary>
    /// Determines if this generator can handle the specified generation request.
    /// </summary>
    /// <param name="request">The generation request to evaluate.</param>
    /// <returns>True if this generator can handle the request; otherwise, false.</returns>
    bool CanGenerate(FileGenerationRequest request);
    
    /// <summary>
    /// Generates the specified derived file based on the provided request parameters.
    /// </summary>
    /// <param name="request">The generation request with all necessary parameters.</param>
    /// <returns>A task that returns the <see cref="FilePath"/> result of file generation operation.</returns>
    Task<FilePath> GenerateAsync(FileGenerationRequest request);
}
