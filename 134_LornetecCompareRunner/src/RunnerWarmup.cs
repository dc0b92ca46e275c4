using log4net;
using System;
using System.IO;
using Lornetec.Aspose.Words;
using Lornetec.Ioc;

namespace Lornetec.CompareRunner
{
    /// <summary>
    /// Pays the one-time static initialisation cost of Aspose.Words at
    /// runner startup, so that the first real compare does not have to.
    /// </summary>
    internal static class RunnerWarmup
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RunnerWarmup));

        public static void WarmupDependencies(IocContainer container)
        {
            // Failures are logged by TryWarmup and never reach the caller.
            TryWarmup("Aspose.Words", () =>
            {
                // Activate the Aspose.Words licence before triggering
                // its lazy static initialisation.
                container.Resolve<WordsActivator>().Activate();

                // Trigger lazy static init.
                var doc = new global::Aspose.Words.Document();
                // A non-empty body makes saving and rendering exercise text layout rather than an
                // empty document.
                new global::Aspose.Words.DocumentBuilder(doc).Write("body");

                // Round-trip through DOCX, then render to PDF.
                using var ms = new MemoryStream();
                doc.Save(ms, global::Aspose.Words.SaveFormat.Docx);

                // Rewind so the loader reads the DOCX from its first byte.
                ms.Position = 0;
                var parsed = new global::Aspose.Words.Document(ms);
                // Rewind again so the PDF is written from the start of the same stream.
                ms.Position = 0;
                parsed.Save(ms, global::Aspose.Words.SaveFormat.Pdf);
            });
        }

        private static void TryWarmup(string libraryName, Action warmup)
        {
            try
            {
                // Any exception, including a licence activation failure, is swallowed here.
                warmup();
            }
            catch (Exception ex)
            {
                // Never throw — the first compare will pay lazy-init's
                // cost but the runner stays alive.
                Log.Warn($"Warmup for {libraryName} failed; " +
                         "will pay lazy-init cost at first use.", ex);
            }
        }
    }
}
