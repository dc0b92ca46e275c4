/*
 * Registers the text-only comparer in the container with one instance per lifetime, and declares
 * the Aspose Words and general docx-compare modules as its dependencies.
 */
using Lornetec.Aspose.Words;
using Lornetec.Ioc;

namespace Lornetec.Docx.Compare.TextOnly;

public class TextOnlyDocxCompareModule : BaseIocModule
{
    private readonly IReadOnlyCollection<BaseIocModule> _dependencies;
    public override IReadOnlyCollection<BaseIocModule> Dependencies => _dependencies;

    public override void Register(IocContainer container)
    {
        container.RegisterPerLifetime<TextOnlyDocxComparer>();
    }

    public TextOnlyDocxCompareModule()
    {
        _dependencies = [
            new AsposeWordsModule(),
            new DocxCompareModule()
        ];
    }
}
