/*
 * Code-behind of the progress window for several comparisons. The constructor fills the view
 * model's task list before binding it. The window closes when the view model raises
 * CloseWindowRequested, and it cancels any running work as it closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
	/// <summary>
	/// Interaction logic for MultipleComparisonProgressWindow.xaml
	/// </summary>
	public partial class MultipleComparisonProgressWindow : LornetecWindowBase, CustomControls.ICloseable
	{
		public MultipleComparisonProgressWindow(MultipleComparisonProgressViewModel viewModel)
		{
			InitializeComponent();
			viewModel.InitializeTasksList();
			DataContext = viewModel;
		}

		/// <summary>
		/// Implemented from ICloseable.
		/// </summary>
		void CustomControls.ICloseable.Close()
		{
			Close();
		}

		public MultipleComparisonProgressViewModel ViewModel => DataContext as MultipleComparisonProgressViewModel;

		private void OnClosing(object sender, CancelEventArgs e)
		{
			ViewModel.CancelIfRunning();
		}
		#region Event Handlers
		private void CloseWindow(object sender, EventArgs e)
		{
			Close();
			ViewModel.CloseWindowRequested -= CloseWindow;
		}
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			ViewModel.OnLoaded();
			// The handler is added on load and removed in CloseWindow, so it stays attached only
			// while the window is shown.
			ViewModel.CloseWindowRequested += CloseWindow;
		}
		#endregion
	}
}
