/*
 * Defines one Word-document step. Scan takes the document and a scan report builder, and Clean
 * also takes a policy and a cleaning report builder.
 */
using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx
{
    internal interface IStep
    {
        void Scan(DocxDocument doc, FileScanBuilder report);
        void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report);
    }
}
