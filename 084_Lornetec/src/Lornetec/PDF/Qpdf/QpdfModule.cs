using Lornetec.Ioc;

namespace Lornetec.PDF.Qpdf;

/// <summary>
/// Makes the native qpdf library resolvable for this assembly when the container is built.
/// </summary>
public sealed class QpdfModule : BaseIocModule
{
    public override void Register(IocContainer container)
    {
        container.RegisterBuilderCallback(_ => NativeDllManager.Initialize());
    }
}
