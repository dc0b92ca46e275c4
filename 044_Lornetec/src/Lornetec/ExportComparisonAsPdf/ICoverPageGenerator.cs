/*
 * Declares how a cover page is produced from the left and right document names.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.ExportComparisonAsPdf;

public interface ICoverPageGenerator
{
    public string GenerateCoverPage(FileName leftDocName, FileName rightDocName, Directory? workingDir = null);
}
