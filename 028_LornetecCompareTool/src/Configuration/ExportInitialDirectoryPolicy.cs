/*
 * Four choices for where an export's folder picker starts, including none.
 */
namespace Lornetec.CompareTool.Configuration;

public enum ExportInitialDirectoryPolicy
{
    Original,
    Revised,
    PreviousLocation,
    None
}
