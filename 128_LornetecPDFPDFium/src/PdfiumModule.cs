using Autofac;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.NativeLibraries;

namespace Lornetec.PDF.PDFium
{
    /// <summary>
    /// Injects the dependencies for the services and repositories of this namespace.
    /// </summary>
    public sealed class PdfiumModule
        : BaseIocModule
    {
        /// <inheritdoc />
        public override void Register(IocContainer container)
        {
            // The loader is resolved and initialized from a builder callback, so the native
            // library is in place once the container is built and before any document is loaded.
            container.RegisterBuilderCallback(
                a_scope => a_scope.Resolve<INativeLibraryLoader>().Initialize()
                );
        }
    }
}
