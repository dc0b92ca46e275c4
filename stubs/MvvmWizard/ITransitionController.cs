// Stand-in for the MvvmWizard package (not served): only the members 028_LornetecCompareTool uses.
using System.Windows.Input;

namespace Lornetec.CompareTool.MvvmWizard.AttributesAndInterfaces
{
    /// <summary>
    /// Navigation commands a wizard hands to its step view models.
    /// </summary>
    public interface ITransitionController
    {
        ICommand NextStepCommand { get; }

        ICommand PreviousStepCommand { get; }

        ICommand FinishCommand { get; }
    }
}
