/*
 * Registers the Word interop policy given at construction and the WordApi type as container
 * singletons.
 */
using Lornetec.Ioc;
using Lornetec.Office.Word;

namespace Lornetec.Office;

public sealed class WordInteropModule : BaseIocModule
{
    private readonly WordInteropPolicy _interopPolicy;

    public WordInteropModule(WordInteropPolicy interopPolicy)
    {
        this._interopPolicy = interopPolicy;
    }

    public override void Register(IocContainer container)
    {
        // The factory returns the stored policy, so the container hands out that same instance.
        container.RegisterSingleton(GetInteropPolicy);

        container.RegisterSingleton<WordApi>();
    }

    private WordInteropPolicy GetInteropPolicy()
    {
        return _interopPolicy;
    }
}
