using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lornetec.CompareTool.ComparisonProgress
{
    /// <summary>
    /// The view of a comparison tab while it runs: it shows the progress view of the step's current
    /// progress view model, MultipleComparisonProgress for a bulk run and SingleComparisonProgress
    /// otherwise, and follows the step when it replaces that view model.
    /// </summary>
    public class ComparisonProgress : UserControl
    {
        public ComparisonProgress(ComparisonProgressWizardStepViewModel viewModel)
        {
            DataContext = viewModel;

            var presenter = new ContentPresenter { ContentTemplateSelector = new ProgressViewSelector() };
            presenter.SetBinding(ContentPresenter.ContentProperty,
                new Binding(nameof(ComparisonProgressWizardStepViewModel.ComparisonProgressViewModel)));
            Content = presenter;
        }

        private sealed class ProgressViewSelector : DataTemplateSelector
        {
            private static readonly DataTemplate MultipleTemplate = new()
            {
                VisualTree = new FrameworkElementFactory(typeof(MultipleComparisonProgress.MultipleComparisonProgress))
            };

            private static readonly DataTemplate SingleTemplate = new()
            {
                VisualTree = new FrameworkElementFactory(typeof(SingleComparisonProgress))
            };

            public override DataTemplate SelectTemplate(object item, DependencyObject container) => item switch
            {
                MultipleComparisonProgress.MultipleComparisonProgressViewModel => MultipleTemplate,
                SingleComparisonProgressViewModel => SingleTemplate,
                _ => null
            };
        }
    }
}
