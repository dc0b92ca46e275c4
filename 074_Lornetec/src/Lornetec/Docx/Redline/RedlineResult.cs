/*
 * Holds the saved base and final redline paths with the revised-line outcome.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.Redline;

public record RedlineResult(FilePath RedlineBasePath, FilePath RedlinePath, RevisedLineStatus RevisedLineStatus);
