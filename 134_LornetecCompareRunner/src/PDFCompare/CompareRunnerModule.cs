/*
 * Defines the dependency-injection module for the compare runner. It builds the sub-modules this
 * host relies on (licensing, config, exception handling, tracking, compare engines, redline,
 * Office conversion, OCR and PDF tuning) and passes them to the base module. It then registers
 * this assembly's request handlers and services. The Word interop policy and the DOCX-to-PDF
 * engine are the only inputs, and they go to the Word interop and Office file conversion modules
 * respectively.
 */
using Autofac;
using Lornetec.Config;
using Lornetec.CompareTool.Licensing;
using Lornetec.Docx.ChangeList;
using Lornetec.Docx.ChangeList.DeparturesTable.Rendering;
using Lornetec.Docx.Common;
using Lornetec.Docx.Compare;
using Lornetec.Docx.Compare.TextOnly;
using Lornetec.Docx.Processor;
using Lornetec.Docx.Redline;
using Lornetec.Docx.RedlineSideBySide;
using Lornetec.ExceptionHandling;
using Lornetec.ExportComparisonAsPdf;
using Lornetec.Monitoring;
using Lornetec.Office;
using Lornetec.Pptx.Redline;
using Lornetec.Office.InstallationInfo;
using Lornetec.Aspose.Cells;
using Lornetec.Aspose.Slides;
using Lornetec.Office.Excel;
using Lornetec.OfficePdfConversion;
using Lornetec.Office.Word;
using Lornetec.OmniPage;
using Lornetec.PDF.Compare;
using Lornetec.PDF.Common.Logging;
using Lornetec.PDF.TablesApi;
using Lornetec.PDF.Tuner;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard;
using Lornetec.Xlsx.Redline;

namespace Lornetec.CompareRunner.PDFCompare
{
    public class CompareRunnerModule : BaseIocModule
    {
        /// <summary>
        /// The sub-module array is built once, at construction, and handed to BaseIocModule, so
        /// adding an engine means adding its module to GetModules.
        /// </summary>
        public CompareRunnerModule(WordInteropPolicy word, DocxToPdfConversionEngine docxToPdfConversion)
            : base(GetModules(word, docxToPdfConversion))
        {
        }

        /// <summary>
        /// Returns a new array on each call. Only the two modules that take the constructor
        /// arguments depend on them; the rest are created with no settings.
        /// </summary>
        private static BaseIocModule[] GetModules(WordInteropPolicy word,
            DocxToPdfConversionEngine docxToPdfConversion) => new BaseIocModule[]
        {
            // The cross-platform loader (x64/x86, linux, osx folders beside each assembly); the
            // legacy one only adds the Windows x64/x86 folder to PATH, so on Linux the compare
            // engines' native libraries were never found.
            new Lornetec.Utilities.NetCore.NativeLibraryLoaderModule(),
            new Lornetec.PDF.PDFium.PdfiumModule(),
            new CompareToolLicenseValidationModule(),
            // The offline validator the third-party gating above resolves (it registers only the
            // validator's config, not the validator).
            new Lornetec.Licensing.LicenseValidationModule(),
            new ConfigLoaderModule(),
            new ExceptionsHandlingModule(),
            new TrackingModule(),
            new TablesApiModule(),
            new DocxCompareModule(),
            new TextOnlyDocxCompareModule(),
            new PdfCompareModule(),
            new ExportComparisonAsPdfModule(),
            new WordInteropModule(word),
            new OfficeFileConversionsModule(docxToPdfConversion),
            new DocxRedlineModule(),
            new DocxChangeListModule(),
            new XlsxRedlineModule(),
            new PptxRedlineModule(),
            new PdfTunerModule(),
            new OmniPageModule()
        };

        /// <summary>
        /// Every registration uses the per-lifetime scope. Three of them map an interface to a
        /// concrete type, namely the steps tracker factory, spreadsheet compare and Office
        /// installation finder. All the others register the type under itself, so consumers must
        /// depend on the concrete class.
        /// </summary>
        public override void Register(IocContainer container)
        {
            // Anything asking for ICoreStepsTrackerFactory gets the desktop implementation here.
            container.RegisterPerLifetime<ICoreStepsTrackerFactory, DesktopCoreStepsTrackerFactory>();
            container.RegisterPerLifetime<ComparisonExecutor>();
            container.RegisterPerLifetime<MergeDocumentsRequestHandler>();
            container.RegisterPerLifetime<FilterPdfPagesRequestHandler>();
            container.RegisterPerLifetime<ConversionRequestHandler>();
            container.RegisterPerLifetime<DocxRedlineToPdfConversionHandler>();
            container.RegisterPerLifetime<GenerateRedlineSummaryDocumentRequestHandler>();
            container.RegisterPerLifetime<ExportRequestHandler>();
            container.RegisterPerLifetime<DocumentMetadataRequestHandler>();
            container.RegisterPerLifetime<RequestHandler>();
            container.RegisterPerLifetime<RequestReceiver>();
            container.RegisterPerLifetime<LaunchOfficeCompareRequestHandler>();
            container.RegisterPerLifetime<RedlineChangeListRequestHandler>();
            container.RegisterPerLifetime<RedlineSideBySideRequestHandler>();
            container.RegisterPerLifetime<RedlineSideBySideProjector>();
            container.RegisterPerLifetime<RedlineSideBySideViewBuilder>();
            container.RegisterPerLifetime<PptxViewerPdfHandler>();
            container.RegisterPerLifetime<Obfuscator>();
            container.RegisterPerLifetime<ObfuscateDocxRequestHandler>();
            container.RegisterPerLifetime<RedlineDeparturesTableRequestHandler>();
            // The combined departures handler's constructor takes an
            // XlsxCombinedDeparturesRenderer, which is registered on the next line. Removing
            // either registration breaks that handler's resolution in this module.
            container.RegisterPerLifetime<CombinedDeparturesTableRequestHandler>();
            container.RegisterPerLifetime<XlsxCombinedDeparturesRenderer>();
            container.RegisterPerLifetime<DocxRedlineRequestHandler>();
            container.RegisterPerLifetime<CompareEmailsHandler>();
            container.RegisterPerLifetime<SlicingPdfToDocxConverter>();
            container.RegisterPerLifetime<TextOnlyDocxComparer>();
            container.RegisterPerLifetime<PdfStructureAnalyzer>();
            container.RegisterPerLifetime<PdfStructureRequestHandler>();
            container.RegisterPerLifetime<OfficeLauncher>();
            // Spreadsheet comparison is exposed only through ISpreadsheetCompare, so it can be
            // swapped here without changing its callers.
            container.RegisterPerLifetime<ISpreadsheetCompare, SpreadsheetCompare>();
            container.RegisterPerLifetime<IOfficeInstallationFinder, OfficeInstallationFinder>();
            container.RegisterPerLifetime<UsedTempFilesSink>();
            container.RegisterPerLifetime<AsposeXlsxConverter>();
            container.RegisterPerLifetime<AsposePptxConverter>();
        }
    }
}
