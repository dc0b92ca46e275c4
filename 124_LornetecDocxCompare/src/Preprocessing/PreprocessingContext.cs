/*
 * Holds the state shared by preprocessing steps: the config and time service supplied at creation,
 * plus one UniqueIdManager per context.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Docx.Compare.Preprocessing;

internal class PreprocessingContext
{
    public required ITimeService TimeService { get; init; }
    public required DocxCompareConfig DocxCompareConfig { get; init; }
    public UniqueIdManager UniqueIdManager { get; } = new();

    /// <summary>
    /// Each call builds a new helper, but every helper shares this context's single
    /// UniqueIdManager.
    /// </summary>
    public DocxCompareConfigHelper GetConfigHelper()
    {
        return new DocxCompareConfigHelper(TimeService, DocxCompareConfig, UniqueIdManager);
    }
}
