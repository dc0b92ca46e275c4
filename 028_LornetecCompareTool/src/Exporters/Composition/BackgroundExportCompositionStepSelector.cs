/*
 * Maps an export execution context to a composition step for the background worker: only
 * Background yields the injected BackgroundExportCompositionStep, and every other value throws.
 */
using System;

namespace Lornetec.CompareTool.Exporters.Composition;

/// <summary>
/// Selects export composition step for background worker exports.
/// Only handles Background context - throws for Viewer/Direct contexts.
/// </summary>
public class BackgroundExportCompositionStepSelector : IExportCompositionStepSelector
{
    private readonly BackgroundExportCompositionStep _backgroundStep;

    public BackgroundExportCompositionStepSelector(BackgroundExportCompositionStep backgroundStep)
    {
        // A null step is rejected at construction, so SelectStep never returns null.
        _backgroundStep = backgroundStep ?? throw new ArgumentNullException(nameof(backgroundStep));
    }

    public IExportCompositionStep SelectStep(ExportExecutionContext context)
    {
        // Viewer and Direct throw InvalidOperationException, while any value outside the named
        // members throws ArgumentOutOfRangeException.
        return context switch
        {
            ExportExecutionContext.Background => _backgroundStep,
            ExportExecutionContext.Viewer => throw new InvalidOperationException("Viewer export context is not supported in background worker. Use ViewerExportCompositionStepSelector instead."),
            ExportExecutionContext.Direct => throw new InvalidOperationException("Direct export context is not supported in background worker. Use ViewerExportCompositionStepSelector instead."),
            _ => throw new ArgumentOutOfRangeException(nameof(context), context, "Unknown export execution context")
        };
    }
}
