/*
 * Registers the office conversion services in the IoC container and declares the Aspose Words,
 * Cells and Slides modules as dependencies. Register adds the shared converters, binds
 * IDocxToPdfConverter according to the engine given to the constructor, and then binds
 * IPdfToDocxConverter to a converter that always throws. The static RegisterPdfToDocxConverter
 * binds IPdfToDocxConverter on a plain Autofac builder to one of three engines.
 */
using Autofac;
using Lornetec.Aspose.Cells;
using Lornetec.Aspose.Slides;
using Lornetec.Aspose.Words;
using Lornetec.Docx.Common;
using Lornetec.DocxLayoutWrapper;
using Lornetec.Ioc;
using Lornetec.Office.PowerPoint;
using Lornetec.Office.Word;
using Lornetec.PDF.Tuner;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using System.Collections.Generic;

namespace Lornetec.OfficePdfConversion
{
    public class OfficeFileConversionsModule : BaseIocModule
    {
        private readonly DocxToPdfConversionEngine docxToPdfConversionEngine;

        private readonly IReadOnlyCollection<BaseIocModule> dependencies;

        public override IReadOnlyCollection<BaseIocModule> Dependencies => dependencies;

        public OfficeFileConversionsModule(DocxToPdfConversionEngine docxToPdfConversionEngine)
        {
            // Built once per module instance and returned unchanged by Dependencies.
            dependencies = new BaseIocModule[]
            {
                new AsposeWordsModule(),
                new AsposeCellsModule(),
                new AsposeSlidesModule()
            };

            this.docxToPdfConversionEngine = docxToPdfConversionEngine;
        }

        public override void Register(IocContainer container)
        {
            container.RegisterSingleton<OfficeToPdfConverter>();
            container.RegisterSingleton<WordApi>();
            container.RegisterSingleton<IDocxCreator, AsposeDocxConverter>();

            // The engine is fixed at construction. A value outside the three named members, such
            // as an integer cast to the enum, throws InvalidCaseException here during
            // registration.
            switch (docxToPdfConversionEngine)
            {
                case DocxToPdfConversionEngine.Aspose:
                    container.RegisterSingleton<IDocxToPdfConverter, AsposeDocxConverter>();
                    break;
                case DocxToPdfConversionEngine.Office:
                    container.RegisterSingleton<IDocxToPdfConverter, WordApi>();
                    break;
                case DocxToPdfConversionEngine.DocxLayout:
                    // Built by hand so the layout converter gets the resolved AsposeDocxConverter
                    // and ITempFileFactory. SingleInstance keeps one converter for the container's
                    // lifetime.
                    container
                        .Builder
                        .Register<IDocxToPdfConverter>(
                            context => new DocxLayoutDocxToPdfConverter(
                                context.Resolve<AsposeDocxConverter>(),
                                context.Resolve<ITempFileFactory>()
                            ))
                        .SingleInstance();
                    break;
                default:
                    throw new InvalidCaseException(docxToPdfConversionEngine);
            }

            // Unless a later registration for IPdfToDocxConverter replaces it, Autofac's last-wins
            // default makes PDF-to-DOCX requests resolve to the always-throwing converter.
            container.RegisterSingleton<IPdfToDocxConverter, EngineRequiredPdfToDocxConverter>();
        }

        /// <summary>
        /// Registers the concrete <see cref="IPdfToDocxConverter"/> used for PDF -> DOCX conversion.
        /// </summary>
        public static void RegisterPdfToDocxConverter(ContainerBuilder builder, PdfToDocxConversionEngine engine)
        {
            switch (engine)
            {
                case PdfToDocxConversionEngine.Apryse:
                    // No lifetime is set, so each resolution invokes the PdfTuner factory with a
                    // fresh TunerConfig and yields a new converter.
                    builder.Register<IPdfToDocxConverter>(context => context.Resolve<PdfTuner.Factory>().Invoke(new TunerConfig()));
                    break;
                case PdfToDocxConversionEngine.Aspose:
                    // ExternallyOwned stops this registration from disposing the resolved
                    // AsposeDocxConverter and leaves its disposal to that type's own registration.
                    // The Office branch does the same for WordApi.
                    builder
                        .Register<IPdfToDocxConverter>(context => context.Resolve<AsposeDocxConverter>())
                        .ExternallyOwned();
                    break;
                case PdfToDocxConversionEngine.Office:
                    builder
                        .Register<IPdfToDocxConverter>(context => context.Resolve<WordApi>())
                        .ExternallyOwned();
                    break;
                default:
                    throw new InvalidCaseException(engine);
            }
        }
    }
}
