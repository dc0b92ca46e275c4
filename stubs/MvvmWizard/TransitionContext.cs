// Stand-in for the MvvmWizard package (not served): only the members 028_LornetecCompareTool uses.
using System.Collections.Generic;

namespace Lornetec.CompareTool.MvvmWizard.Classes
{
    /// <summary>
    /// Describes one move between wizard steps. Steps may redirect it (<see cref="TransitToStep"/>)
    /// or cancel it (<see cref="AbortTransition"/>) while it is being left.
    /// </summary>
    public class TransitionContext
    {
        public TransitionContext(
            int transitedFromStep,
            int transitToStep,
            IReadOnlyDictionary<int, string> stepIndices,
            Dictionary<string, object> sharedContext)
        {
            TransitedFromStep = transitedFromStep;
            TransitToStep = transitToStep;
            StepIndices = stepIndices;
            SharedContext = sharedContext;
        }

        /// <summary>Index of the step being left.</summary>
        public int TransitedFromStep { get; }

        /// <summary>Index of the step to move to.</summary>
        public int TransitToStep { get; set; }

        /// <summary>When set, the wizard stays on the current step.</summary>
        public bool AbortTransition { get; set; }

        /// <summary>Step index to step name.</summary>
        public IReadOnlyDictionary<int, string> StepIndices { get; }

        /// <summary>Values handed from one step to the next; lives as long as the wizard.</summary>
        public Dictionary<string, object> SharedContext { get; }
    }
}
