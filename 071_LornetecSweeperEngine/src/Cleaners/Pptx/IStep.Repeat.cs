using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

//
// Cleaners all for modular actions against the document, in the
// order stated here.
//
internal interface IStep
{
    /// <summary>
    /// Scan reports only. Clean both changes the document and records each change in the report.
    /// </summary>
    void Scan(PresentationDocument doc, FileScanBuilder report);

    /// <param name="policy">The policy in force, needed by the bulk text replacement step's placeholder expansion.</param>
    void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report);
}

/// <summary>A <c><![CDATA[<a:videoFile>]]></c> or <c><![CDATA[<a:audioFile>]]></c> reference.</summary>
internal enum MediaType
{
    Video,
    Audio,
}
