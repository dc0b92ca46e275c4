using Autofac;
using Lornetec.Ioc;
using Lornetec.PDF.Tuner;
using Lornetec.ThirdParty.License;

namespace Lornetec.Pdf.Tuner
{
    /// <summary>
    /// Command-line start of the tuner: converts the PDF named first to the .docx named second
    /// with the real PdfTuner and its default steps. Returns 0 on success, 1 when the conversion
    /// fails (the message goes to standard error), 2 on wrong arguments.
    /// </summary>
    public static class Tuner
    {
        public static async Task<int> Run(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Lornetec.PDF.Tuner <input.pdf> <output.docx>");
                return 2;
            }

            await using var container = new IocContainer();
            container.Builder.RegisterType<ToolLicenseAccessControl>().As<IThirdPartyLicenseAccessControl>().SingleInstance();
            container.LoadAndStart(new ThirdPartyLicenseModule(), new PdfTunerModule());

            try
            {
                PdfTuner tuner = container.Get<PdfTuner.Factory>()(new TunerConfig());
                tuner.ConvertFileToDocx(args[0], args[1]);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"{e.GetType().Name}: {e.Message}");
                return 1;
            }
        }

        /// <summary>
        /// The tool carries no product licence of its own, so no third-party licence is granted
        /// to it (as for the bind converter's own policy).
        /// </summary>
        private sealed class ToolLicenseAccessControl : IThirdPartyLicenseAccessControl
        {
            public bool CanUseAsposeCellsLicense() => false;

            public bool CanUseAsposeSlidesLicense() => false;

            public bool CanUseAsposeWordsLicense() => false;

            public bool CanUseApryseLicense() => false;

            public bool CanUseTungstenLicense() => false;
        }
    }
}
