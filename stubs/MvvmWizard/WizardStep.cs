// Stand-in for the MvvmWizard package (not served): only the members 028_LornetecCompareTool uses.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lornetec.CompareTool.MvvmWizard.Controls
{
    /// <summary>
    /// One step of a <see cref="Wizard"/>. Its view is created from <see cref="ViewType"/> the first time
    /// the step is shown, unless content was given directly.
    /// </summary>
    public class WizardStep : ContentControl
    {
        public static readonly DependencyProperty ViewTypeProperty = DependencyProperty.Register(
            nameof(ViewType), typeof(Type), typeof(WizardStep), new PropertyMetadata(null));

        public Type ViewType
        {
            get => (Type)GetValue(ViewTypeProperty);
            set => SetValue(ViewTypeProperty, value);
        }

        /// <summary>
        /// The data context of the step's view, normally the step's view model.
        /// </summary>
        public object UnderlyingDataContext => (Content as FrameworkElement)?.DataContext ?? Content;

        internal void EnsureView(Func<Type, object> viewResolver)
        {
            if (Content != null || ViewType == null || viewResolver == null)
            {
                return;
            }

            Content = viewResolver(ViewType);
        }
    }
}
