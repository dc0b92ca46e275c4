// Stand-in for the MvvmWizard package (not served): only the members 028_LornetecCompareTool uses.
using System;

namespace Lornetec.CompareTool.MvvmWizard.Classes
{
    /// <summary>
    /// Process-wide wizard settings.
    /// </summary>
    public sealed class WizardSettings
    {
        public static WizardSettings Instance { get; } = new WizardSettings();

        private WizardSettings()
        {
        }

        /// <summary>
        /// Creates a step's view from its type; used by wizards that have no resolver of their own.
        /// </summary>
        public Func<Type, object> ViewResolver { get; set; }
    }
}
