/*
 * Turns a resource identifier string into an input file for comparison.
 */
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.InputFile;

public interface IInputResourceIdentifierResolverService
{
    IInputFile Resolve(string resourceIdentifier);
}
