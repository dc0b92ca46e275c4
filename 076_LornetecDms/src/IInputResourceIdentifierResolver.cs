using Lornetec.Dms.InputFile;

namespace Lornetec.Dms;

/// <summary>
/// Resolver for input files with a resource identifier (e.g., a file URI).
/// </summary>
public interface IInputResourceIdentifierResolver
{
    /// <summary>
    /// The name of the input file source the resolver is for.
    /// </summary>
    FileSource Source { get; }
    
    /// <summary>
    /// Determine if the resolver can resolve a URI.
    /// </summary>
    /// <param name="resourceIdentifier">The URI to resolve.</param>
    /// <returns>If the input file can be resolved, true. Otherwise, false.</returns>
    bool CanHandle(string resourceIdentifier);

    /// <summary>
    /// Resolve an input file from a URI.
    /// </summary>
    /// <param name="resourceIdentifier">The URI to resolve the input file from.</param>
    IInputFile Resolve(string resourceIdentifier);
}
