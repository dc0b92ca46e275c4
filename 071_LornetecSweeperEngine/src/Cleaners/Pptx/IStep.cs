/*
 * A PowerPoint step that pairs a scan of a PresentationDocument with a policy-driven clean;
 * MediaType tells video apart from audio.
 */
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx
{
    internal interface IStep
    {
        void Scan(PresentationDocument doc, FileScanBuilder report);
        void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report);
    }

    internal enum MediaType
    {
        Video,
        Audio
    }
}
