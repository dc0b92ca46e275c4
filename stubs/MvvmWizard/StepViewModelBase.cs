// Stand-in for the MvvmWizard package (not served): only the members 028_LornetecCompareTool uses.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Lornetec.CompareTool.MvvmWizard.AttributesAndInterfaces;

namespace Lornetec.CompareTool.MvvmWizard.Classes
{
    /// <summary>
    /// Base of a wizard step's view model.
    /// </summary>
    public abstract class StepViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by the wizard hosting the step; null while the step is used outside a wizard.
        /// </summary>
        public ITransitionController TransitionController { get; set; }

        public virtual Task OnTransitedTo(TransitionContext transitionContext)
        {
            return Task.CompletedTask;
        }

        public virtual Task OnTransitedFrom(TransitionContext transitionContext)
        {
            return Task.CompletedTask;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
