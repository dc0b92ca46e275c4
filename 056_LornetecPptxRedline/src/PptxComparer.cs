using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Pptx.ChangeList;
using Lornetec.Aspose.Slides;

namespace Lornetec.Pptx.Redline;

/// <summary>
/// Provides a comparer that generates PPTX redlines.
/// </summary>
public sealed class PptxComparer
{
    private readonly SlidesActivator m_activator;
    private readonly ITempFileFactory? m_tempFileFactory;

    /// <summary>
    /// Creates a new PptxComparer.
    /// </summary>
    /// <param name="activator">
    /// The activator to use.
    /// </param>
    /// <param name="tempFileFactory">
    /// The factory to use for generating temporary files, such as the redline output.
    /// </param>
    public PptxComparer(SlidesActivator activator, ITempFileFactory? tempFileFactory = null)
    {
        m_activator = activator;
        m_tempFileFactory = tempFileFactory;
    }

    /// <summary>
    /// Compares the two input paths and produces a redline.
    /// </summary>
    /// <param name="leftPath">
    /// The original PPTX file.
    /// </param>
    /// <param name="rightPath">
    /// The changed PPTX file.
    /// </param>
    /// <param name="config">
    /// The configuration to use. If null, we'll use the default config.
    /// </param>
    /// <param name="cancellationToken">
    /// The cancellation token to use for the comparison.
    /// </param>
    /// <returns>
    /// The result of the comparison.
    /// </returns>
    public PptxCompareResult Compare(FilePath leftPath, FilePath rightPath, PowerPointRedlineConfig? config = null, CancellationToken? cancellationToken = null)
    {
        // Activation runs before any Slides work is done.
        m_activator.Activate();
        
        // A config with GenerateChangeList set gets a real registry; a null config stands for
        // the default config, whose flag decides the same way.
        PowerPointRedlineConfig registryConfig = config ?? new PowerPointRedlineConfig();
        IEventRegistry registry = registryConfig.GenerateChangeList
            ? new EventRegistry(registryConfig.MarkupSettings)
            : NoOpEventRegistry.Instance;

        // The output path is picked in this order: the config's OutputPath, then the injected
        // factory, then the shared default factory.
        FilePath outputPath = config?.OutputPath
                              ?? m_tempFileFactory?.FromFileName("powerpoint_redline.pptx").FilePath 
                              ?? TempFileFactory.Default.FromFileName("powerpoint_redline.pptx").FilePath; 

        // The default config is filled in only after the path is chosen, so it does not
        // affect the path.
        config ??= registryConfig;
            
        var comparer = new PptxComparerCore(config);
        comparer.Compare(leftPath, rightPath, registry, outputPath, cancellationToken);
        // The caller owns the registry and should dispose it after reading.
        return new PptxCompareResult(outputPath, registry, config);
    }
}
