using System;
using Lornetec.Ioc;
using Lornetec.Sweeper.Engine.Media;

namespace Lornetec.Sweeper.Engine;

/// <summary>
/// Registers the Sweeper engine. ExifTool is started only when an image is first processed, and one
/// wrapper serves every engine; each resolution of <see cref="ISweeperEngine"/> gets its own engine.
/// PDF conversion is not available unless a host registers its own <see cref="IDocumentToPdfConverter"/>
/// after this module.
/// </summary>
public sealed class SweeperEngineModule : BaseIocModule
{
    public override void Register(IocContainer container)
    {
        container.RegisterSingleton(() => new Lazy<ExifToolWrapper>(ExifToolWrapper.CreateStarted));
        container.RegisterTransient<ISweeperEngine, SweeperEngine>();
        container.RegisterSingleton<IDocumentToPdfConverter, NotImplementedDocumentToPdfConverter>();
    }
}
