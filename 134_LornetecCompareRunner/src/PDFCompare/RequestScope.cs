/*
 * Builds a per-request child container. Every request gets a temp file factory tied to its context
 * id, and conversion and merge requests that name a PDF-to-DOCX engine also get that engine's
 * converter registered. The caller owns the returned scope and must dispose it.
 */
using Autofac;
using Lornetec.Docx.Common;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.CompareRunner.Messages;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.OfficePdfConversion;

namespace Lornetec.CompareRunner.PDFCompare
{
    public static class RequestScope
    {
        public static IocContainer Start(IocContainer container, RequestBase request)
        {
            var sessionTempFileFactory = TempFileFactory.ForSession(request.ContextId.Value);
            var pdfToDocxEngine = GetPdfToDocxEngine(request);
            return container.StartChildScope(builder =>
            {
                builder.RegisterInstance(sessionTempFileFactory).As<ITempFileFactory>();
                if (pdfToDocxEngine.HasValue)
                {
                    OfficeFileConversionsModule.RegisterPdfToDocxConverter(
                        builder,
                        pdfToDocxEngine.Value
                    );
                }
            });
        }

        /// <summary>
        /// Only these two request types carry an engine choice; any other request, or a null
        /// engine, leaves the converter registration untouched.
        /// </summary>
        private static PdfToDocxConversionEngine? GetPdfToDocxEngine(RequestBase request)
        {
            if (request is ConversionRequest conversionRequest)
            {
                return conversionRequest.PdfToDocxConversionEngine;
            }

            if (request is MergeDocumentsRequest mergeRequest)
            {
                return mergeRequest.PdfToDocxConversionEngine;
            }

            return null;
        }
    }
}
