using Autofac;
using Lornetec.Aspose.Slides;
using Lornetec.BipartiteMatching;
using Lornetec.Ioc;
using JetBrains.Annotations;

namespace Lornetec.Pptx.Redline;

/// <summary>
/// Ioc Module for Red Line.
/// </summary>
[UsedImplicitly]
public class PptxRedlineModule : BaseIocModule
{
    /// <summary>
    /// This module can only be registered together with the Aspose Slides module.
    /// </summary>
    private readonly IReadOnlyCollection<BaseIocModule> _dependencies =
    [
        new AsposeSlidesModule(),
    ];

    /// <summary>
    /// Gets the list of IOC dependencies.
    /// </summary>
    public override IReadOnlyCollection<BaseIocModule> Dependencies
    {
        get { return this._dependencies; }
    }

    /// <summary>
    /// Register the services with the IOC container.
    /// </summary>
    /// <param name="container">The container to register types implement in this library with.</param>
    public override void Register(IocContainer container)
    {
        // Setup the components for the bipartite matching library.  This includes passing in the native
        // library loader to the library.
        container.RegisterBuilderCallback(
            scope =>
            {
                // The native libraries are initialized when the container is built, before a
                // PptxComparer resolved from it can use the matching code.
                var loader = scope.Resolve<Utilities.NetStandard.NativeLibraries.INativeLibraryLoader>();
                CompareNativeLibraries.Initialize(loader);
            }
        );

        // One PptxComparer is shared within each lifetime scope.
        container.RegisterPerLifetime<PptxComparer>();
    }
}
