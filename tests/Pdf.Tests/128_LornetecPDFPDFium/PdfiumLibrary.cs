using Lornetec.Ioc;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetCore;

namespace Lornetec.Pdf.Tests
{
    /// <summary>
    /// A program's container with 128's PdfiumModule: 112's loader then takes 128's native calls to
    /// linux/libpdfium.so beside the assembly (the stand-in for the product's PDFium build, stubs/PDFium).
    /// </summary>
    internal static class PdfiumLibrary
    {
        private static readonly IocContainer Container = Start();

        private static IocContainer Start()
        {
            var container = new IocContainer();
            container.LoadAndStart(new NativeLibraryLoaderModule(), new PdfiumModule());
            return container;
        }

        /// <summary>Runs the container's start once per test process.</summary>
        public static void Load() => _ = Container;
    }
}
