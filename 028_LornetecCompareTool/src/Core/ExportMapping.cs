/*
 * Translates a runner export identifier into the matching artifact identifier, using an optional
 * file format for some exports. Only the Redline, Original and Revised cases look at the format,
 * and every other case ignores it.
 */
namespace Lornetec.CompareTool.Core
{
    using System;

    /// <summary>Maps <see cref="ExportIdentifiers"/> (runner) into <see cref="ArtifactIdentifiers"/>.</summary>
    public static class ExportMapping
    {
        /// <summary>
        /// The format is compared after lowercasing, so "PDF" and "pdf" match alike. A null format
        /// matches nothing and takes the fallback of its case.
        /// </summary>
        public static ArtifactIdentifiers MapToArtifact(ExportIdentifiers exportId, string format = null)
        {
            switch (exportId)
            {
                // For example, Redline with "xlsx" gives RedlineXlsx, while null or an unlisted
                // format such as "html" falls through to RedlineDocx.
                case ExportIdentifiers.Redline:
                    if (format?.ToLowerInvariant() == "pdf")
                        return ArtifactIdentifiers.RedlinePdf;
                    if (format?.ToLowerInvariant() == "docx")
                        return ArtifactIdentifiers.RedlineDocx;
                    if (format?.ToLowerInvariant() == "pptx")
                        return ArtifactIdentifiers.RedlinePptx;
                    if (format?.ToLowerInvariant() == "xlsx")
                        return ArtifactIdentifiers.RedlineXlsx;
                    return ArtifactIdentifiers.RedlineDocx;

                case ExportIdentifiers.TrackChanges:
                    return ArtifactIdentifiers.TrackChanges;
                case ExportIdentifiers.ChangedPages:
                    return ArtifactIdentifiers.ChangedPages;
                // Only "pdf" selects a different artifact here. "docx" or null gives the plain
                // Original, and Revised below works the same way.
                case ExportIdentifiers.Original:
                    if (format?.ToLowerInvariant() == "pdf")
                        return ArtifactIdentifiers.OriginalPdf;
                    return ArtifactIdentifiers.Original;
                case ExportIdentifiers.Revised:
                    if (format?.ToLowerInvariant() == "pdf")
                        return ArtifactIdentifiers.RevisedPdf;
                    return ArtifactIdentifiers.Revised;
                case ExportIdentifiers.ChangesReport:
                    return ArtifactIdentifiers.ChangesReport;
                case ExportIdentifiers.SideBySide:
                    return ArtifactIdentifiers.SideBySide;
                case ExportIdentifiers.SideBySideSingleDocument:
                    return ArtifactIdentifiers.SideBySideSingle;
                case ExportIdentifiers.OriginalWithHighlights:
                    return ArtifactIdentifiers.OriginalHighlights;
                case ExportIdentifiers.RevisedWithHighlights:
                    return ArtifactIdentifiers.RevisedHighlights;
                case ExportIdentifiers.DeparturesTable:
                    return ArtifactIdentifiers.DeparturesTable;
                case ExportIdentifiers.AiReadyRedline:
                    return ArtifactIdentifiers.AiReadyRedline;
                // Any identifier without a case throws, so a new export identifier must be added
                // here before it can be mapped.
                default:
                    throw new ArgumentOutOfRangeException(nameof(exportId), exportId, "Unknown export identifier");
            }
        }
    }
}
