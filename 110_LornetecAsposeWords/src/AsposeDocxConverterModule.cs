/*
 * Registers AsposeDocxConverter as the shared singleton IDocxToPdfConverter, pulling in
 * AsposeWordsModule for the activator and converter registrations.
 */
using System.Collections.Generic;
using Lornetec.Docx.Common;
using Lornetec.Ioc;

namespace Lornetec.Aspose.Words
{
    public class AsposeDocxConverterModule : BaseIocModule
    {
        public override IReadOnlyCollection<BaseIocModule> Dependencies { get; } = new[]
        {
            new AsposeWordsModule()
        };

        public override void Register(IocContainer container)
        {
            container.RegisterSingleton<IDocxToPdfConverter, AsposeDocxConverter>();
        }
    }
}
