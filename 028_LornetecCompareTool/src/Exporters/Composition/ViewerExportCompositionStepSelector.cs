/*
 * Chooses the composition step that matches an export execution context (viewer, direct or
 * background). Each step is supplied once through the constructor and reused for every selection.
 */
using System;
using Lornetec.CompareTool.Exporters.FileGeneration;

namespace Lornetec.CompareTool.Exporters.Composition
{
    public class ViewerExportCompositionStepSelector : IExportCompositionStepSelector
    {
        private readonly ViewerExportCompositionStep _viewerStep;
        private readonly DirectExportCompositionStep _directStep;
        private readonly BackgroundExportCompositionStep _backgroundStep;

        public ViewerExportCompositionStepSelector(
            ViewerExportCompositionStep viewerStep,
            DirectExportCompositionStep directStep,
            BackgroundExportCompositionStep backgroundStep)
        {
            // Checking for null at construction makes a missing step fail here, rather than later
            // when an export selects it.
            _viewerStep = viewerStep ?? throw new ArgumentNullException(nameof(viewerStep));
            _directStep = directStep ?? throw new ArgumentNullException(nameof(directStep));
            _backgroundStep = backgroundStep ?? throw new ArgumentNullException(nameof(backgroundStep));
        }

        public IExportCompositionStep SelectStep(ExportExecutionContext context)
        {
            // An enum value outside the three known contexts, such as one cast from an undefined
            // integer, throws instead of returning null.
            return context switch
            {
                ExportExecutionContext.Viewer => _viewerStep,
                ExportExecutionContext.Direct => _directStep,
                ExportExecutionContext.Background => _backgroundStep,
                _ => throw new ArgumentOutOfRangeException(nameof(context), context, "Unknown export execution context")
            };
        }
    }
}
