using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Pptx.ChangeList;

namespace Lornetec.Pptx.Redline;

/// <summary>
/// Defines the results of a PPTX comparison.
/// </summary>
/// <param name="Redline">
/// The output redline file.
/// </param>
/// <param name="Registry">
/// The change list. Ensure to dispose when you're done reading from it.
/// </param>
/// <param name="Config">
/// The configuration used to generate the redline.
/// </param>
public record PptxCompareResult(
    FilePath Redline,
    IEventRegistry Registry,
    PowerPointRedlineConfig Config
    );
