// Stand-in for the MvvmWizard package (not served): only the members 028_LornetecCompareTool uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Lornetec.CompareTool.MvvmWizard.AttributesAndInterfaces;
using Lornetec.CompareTool.MvvmWizard.Classes;

namespace Lornetec.CompareTool.MvvmWizard.Controls
{
    /// <summary>
    /// Shows one <see cref="WizardStep"/> at a time and moves between them, letting the step view
    /// models redirect or cancel each move.
    /// </summary>
    [ContentProperty(nameof(Steps))]
    public class Wizard : ContentControl, ITransitionController
    {
        private readonly Dictionary<string, object> _sharedContext = new Dictionary<string, object>();
        private bool _isTransiting;

        public Wizard()
        {
            NextStepCommand = new WizardCommand(() => TransitAsync(CurrentIndex + 1));
            PreviousStepCommand = new WizardCommand(() => TransitAsync(CurrentIndex - 1));
            FinishCommand = new WizardCommand(() => TransitAsync(Steps.Count));
            Loaded += OnLoaded;
        }

        public ObservableCollection<WizardStep> Steps { get; } = new ObservableCollection<WizardStep>();

        /// <summary>
        /// Creates step views from their types; <see cref="WizardSettings.ViewResolver"/> when not set.
        /// </summary>
        public Func<Type, object> ViewResolver { get; set; }

        public int CurrentIndex { get; private set; } = -1;

        public WizardStep CurrentStep => CurrentIndex >= 0 && CurrentIndex < Steps.Count ? Steps[CurrentIndex] : null;

        public ICommand NextStepCommand { get; }

        public ICommand PreviousStepCommand { get; }

        public ICommand FinishCommand { get; }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (CurrentIndex < 0 && Steps.Count > 0)
            {
                _ = TransitAsync(0);
            }
        }

        private async Task TransitAsync(int target)
        {
            if (_isTransiting)
            {
                return;
            }

            _isTransiting = true;
            try
            {
                var stepIndices = Steps
                    .Select((step, index) => (step, index))
                    .ToDictionary(x => x.index, x => x.step.Name);
                var context = new TransitionContext(CurrentIndex, target, stepIndices, _sharedContext);

                if (CurrentStep?.UnderlyingDataContext is StepViewModelBase leaving)
                {
                    await leaving.OnTransitedFrom(context);
                    if (context.AbortTransition)
                    {
                        return;
                    }
                }

                // Moving past either end leaves the current step without showing another one.
                if (context.TransitToStep < 0 || context.TransitToStep >= Steps.Count)
                {
                    return;
                }

                CurrentIndex = context.TransitToStep;
                var step = Steps[CurrentIndex];
                step.EnsureView(ViewResolver ?? WizardSettings.Instance.ViewResolver);
                Content = step;

                if (step.UnderlyingDataContext is StepViewModelBase entering)
                {
                    entering.TransitionController = this;
                    // The step may move on from inside OnTransitedTo, so the move counts as done here.
                    _isTransiting = false;
                    await entering.OnTransitedTo(context);
                }
            }
            finally
            {
                _isTransiting = false;
            }
        }

        private sealed class WizardCommand : ICommand
        {
            private readonly Func<Task> _execute;

            public WizardCommand(Func<Task> execute)
            {
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter) => true;

            public async void Execute(object parameter)
            {
                await _execute();
            }
        }
    }
}
