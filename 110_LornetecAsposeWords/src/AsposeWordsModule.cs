/*
 * Registers WordsActivator and AsposeDocxConverter as singletons, so converters resolved from one
 * container share one activator; depends on DocxCommonModule.
 */
using System.Collections.Generic;
using Lornetec.Ioc;

namespace Lornetec.Aspose.Words
{
    public class AsposeWordsModule : BaseIocModule
    {
        public override IReadOnlyCollection<BaseIocModule> Dependencies { get; } = new[]
        {
            new Docx.Common.DocxCommonModule()
        };

        public override void Register(IocContainer container)
        {
            container.RegisterSingleton<WordsActivator>();
            container.RegisterSingleton<AsposeDocxConverter>();
        }
    }
}
