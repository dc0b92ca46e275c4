/*
 * Hosts the single-comparison progress view. It builds the view model's task list before binding
 * and connects the view model's close request to closing the window once loaded. When the window
 * starts closing, it cancels a running comparison.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.CustomControls;

namespace Lornetec.CompareTool.ComparisonProgress
{
    public partial class SingleComparisonProgressWindow : LornetecWindowBase, ICloseable
    {
        public SingleComparisonProgressWindow(SingleComparisonProgressViewModel viewModel)
        {
            InitializeComponent();

            // Filled before DataContext is set, so the tasks are present when bindings first
            // resolve.
            viewModel.InitializeTasksList();

            DataContext = viewModel;
        }

        /// <summary>
        /// Yields null if DataContext is not a SingleComparisonProgressViewModel.
        /// </summary>
        public new SingleComparisonProgressViewModel ViewModel => DataContext as SingleComparisonProgressViewModel;

        void ICloseable.Close() => Close();

        private void OnClosing(object sender, CancelEventArgs e)
        {
            ViewModel.CancelIfRunning();
        }

        private void OnCloseWindowRequested(object sender, EventArgs e)
        {
            Close();
            // Removes the subscription made in OnLoaded.
            ViewModel.CloseWindowRequested -= OnCloseWindowRequested;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.OnLoaded();
            ViewModel.CloseWindowRequested += OnCloseWindowRequested;
        }
    }
}
