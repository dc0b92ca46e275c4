/*
 * Registers the direct-export services for one comparison in the IoC container. The context given
 * to the constructor is registered as a singleton instance, so
 * AdditionalSaveOptionViewModelFactory, which takes that context, receives this same object when
 * it is resolved.
 */
using Lornetec.CompareTool.CompareSelector.DirectExportDialog;
using Lornetec.CompareTool.ComparisonDisplay.SaveFileFromViewerDialog;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.Ioc
{
    public class DirectExportModule : BaseIocModule
    {
        private readonly PreprocessedComparisonContext m_Context;

        public DirectExportModule(PreprocessedComparisonContext context)
        {
            m_Context = context;
        }

        public override void Register(IocContainer container)
        {
            container.RegisterSingleton(() => m_Context);
            container.RegisterSingleton<AdditionalSaveOptionViewModelFactory>();
            // DirectExportPostProcessor is registered under the interfaces it implements, so
            // consumers resolve it through those interfaces rather than by its concrete type.
            container.RegisterSingletonAsImplementedInterfaces<DirectExportPostProcessor>();
            container.RegisterSingleton<SaveFileFromViewerDialogService>();
            container.RegisterSingleton<SaveFileFromViewerViewModel>();
        }
    }
}
