/*
 * Registers one shared OmniPage engine and a per-lifetime PDF-to-DOCX converter, which is exposed
 * both as itself and as the IPdfOcrProvider implementation. Also declares the license and PDF
 * tuner modules as dependencies.
 */
using System.Collections.Generic;
using Lornetec.Ioc;
using Lornetec.PDF.Tuner;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.ThirdParty.License;

namespace Lornetec.OmniPage
{

    public class OmniPageModule : BaseIocModule
    {
        private readonly IReadOnlyCollection<BaseIocModule> _dependencies;
        public override IReadOnlyCollection<BaseIocModule> Dependencies => _dependencies;


        public override void Register(IocContainer container)
        {


            // Singleton, so every converter shares one engine and its activate-once state.
            container.RegisterSingleton<OmniPageEngine>();
            container.RegisterPerLifetime<OmniPagePdfToDocxConverter>();
            container.RegisterPerLifetime<Docx.Common.IPdfOcrProvider, OmniPagePdfToDocxConverter>();
            
            
        }

         public OmniPageModule()
        {
            _dependencies = new BaseIocModule[]
            {
                new ThirdPartyLicenseModule(),
                new PdfTunerModule()
            };
        }
    }
}
