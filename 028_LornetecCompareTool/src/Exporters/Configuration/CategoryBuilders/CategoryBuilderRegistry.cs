using System;
using System.Collections.Generic;
using log4net;

namespace Lornetec.CompareTool.Exporters.Configuration.CategoryBuilders;

/// <summary>
/// Central registry for all category builders with case-exhaustive mapping.
/// </summary>
public static class CategoryBuilderRegistry
{
    private static readonly ILog _log = LogManager.GetLogger(typeof(CategoryBuilderRegistry));
    
    /// <summary>
    /// Only these three output types have general builders, so ValidateRegistrations throws if the
    /// enum has any other value.
    /// </summary>
    private static readonly Dictionary<ComparisonOutputType, Func<ICategoryBuilder>> _builderFactories = new()
    {
        [ComparisonOutputType.SideBySide] = () => new SideBySideCategoryBuilder(),
        [ComparisonOutputType.Redline] = () => new RedlineCategoryBuilder(),
        [ComparisonOutputType.TrackChanges] = () => new TrackChangesCategoryBuilder(),
    };
    
    /// <summary>
    /// The key needs an exact match on both flags; a redline with both workbook and slides set
    /// matches neither entry and uses the general redline builder.
    /// </summary>
    private static readonly Dictionary<(ComparisonOutputType, bool isWorkbook, bool isSlides), Func<ICategoryBuilder>> _specializedBuilderFactories = new()
    {
        // Specialized builders for different document types
        [(ComparisonOutputType.Redline, true, false)] = () => new WorkbookCategoryBuilder(),     // Workbook redlines
        [(ComparisonOutputType.Redline, false, true)] = () => new SlidesCategoryBuilder(),       // Slides redlines
    };

    /// <summary>
    /// Gets a category builder for the specified export capabilities.
    /// This method supports specialized builders for Workbook and Slides workflows.
    /// </summary>
    public static ICategoryBuilder GetBuilder(ExportCapabilities capabilities)
    {
        // This conversion selects the builder and the specialized key, so it must be correct for
        // every output type.
        var comparisonOutputType = capabilities.OutputType.ToComparisonOutputType();
        _log.Info($"Requesting builder for output type: {comparisonOutputType}, IsWorkbook: {capabilities.IsWorkbook}, IsSlides: {capabilities.IsSlides}");
        _log.Info($"Original ComparisonOutput: {capabilities.OutputType} -> ComparisonOutputType: {comparisonOutputType}");
        
        // Check for specialized builders first (Workbook & Slides)
        var specializedKey = (comparisonOutputType, capabilities.IsWorkbook, capabilities.IsSlides);
        // Specialized builders are checked before general ones, so a workbook or slides redline
        // never reaches the plain redline builder.
        if (_specializedBuilderFactories.TryGetValue(specializedKey, out var specializedFactory))
        {
            // Each call runs its factory, so callers get a new builder every time rather than a
            // shared one.
            var specializedBuilder = specializedFactory();
            _log.Info($"✅ Created specialized builder: {specializedBuilder.GetType().Name}");
            return specializedBuilder;
        }
        
        // Fallback to general builders
        if (!_builderFactories.TryGetValue(comparisonOutputType, out var factory))
        {
            // An unregistered type is logged and thrown, never defaulted.
            var availableTypes = string.Join(", ", _builderFactories.Keys);
            var errorMessage = $"No builder registered for output type '{comparisonOutputType}'. Available types: {availableTypes}";
            _log.Error($"❌ {errorMessage}");
            throw new InvalidOperationException(errorMessage);
        }
        
        var builder = factory();
        _log.Info($"✅ Created general builder: {builder.GetType().Name} for output type: {comparisonOutputType}");
        return builder;
    }

    /// <summary>
    /// Gets a category builder for the specified comparison output type (legacy method).
    /// </summary>
    public static ICategoryBuilder GetBuilder(ComparisonOutputType outputType)
    {
        _log.Info($"Requesting builder for output type: {outputType} (legacy method)");
        
        // This overload ignores the workbook and slides flags, so it never returns a specialized
        // builder.
        if (!_builderFactories.TryGetValue(outputType, out var factory))
        {
            var availableTypes = string.Join(", ", _builderFactories.Keys);
            var errorMessage = $"No builder registered for output type '{outputType}'. Available types: {availableTypes}";
            _log.Error(errorMessage);
            throw new InvalidOperationException(errorMessage);
        }
        
        var builder = factory();
        _log.Info($"Created builder: {builder.GetType().Name} for output type: {outputType}");
        return builder;
    }

    /// <summary>
    /// Checks if a builder is registered for the given output type.
    /// </summary>
    public static bool IsBuilderRegistered(ComparisonOutputType outputType) => _builderFactories.ContainsKey(outputType);

    /// <summary>
    /// Gets all registered output types.
    /// </summary>
    public static IEnumerable<ComparisonOutputType> GetRegisteredOutputTypes() => _builderFactories.Keys;

    /// <summary>
    /// Validates that all ComparisonOutputType enum values have registered builders.
    /// </summary>
    public static void ValidateRegistrations()
    {
        _log.Info("Validating builder registrations...");
        
        var missingTypes = new List<ComparisonOutputType>();

        // Every enum value must have a general builder; specialized entries do not count.
        foreach (var enumValue in Enum.GetValues<ComparisonOutputType>())
        {
            if (!IsBuilderRegistered(enumValue))
            {
                missingTypes.Add(enumValue);
            }
        }

        if (missingTypes.Count > 0)
        {
            var errorMessage = $"Missing builder registrations for output types: {string.Join(", ", missingTypes)}";
            _log.Error(errorMessage);
            throw new InvalidOperationException(errorMessage);
        }
        
        _log.Info($"✅ All {Enum.GetValues<ComparisonOutputType>().Length} output types have registered builders");
    }
}
