/*
 * Hosts a CompareSelector control in a window with its own title bar. The window adopts the
 * control's view model as its DataContext and closes when that view model raises
 * CloseWindowRequested. Window geometry is saved on every state change and on closing. Saved
 * geometry is re-applied at SourceInitialized only if it existed when the window was constructed.
 * State changes raise PropertyChanged for IsWindowNormal and IsWindowMaximized so bindings to them
 * refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Lornetec.CompareTool.ComparisonDisplay;

namespace Lornetec.CompareTool.CompareSelector
{
    using static App;

    public partial class CompareSelectorWindow : INotifyPropertyChanged
    {
        private readonly bool _savedWindowGeometryExists;
        private readonly CompareSelectorViewModel _vm  = null!;

        public bool IsWindowNormal => WindowState == WindowState.Normal;

        public bool IsWindowMaximized => WindowState == WindowState.Maximized;

        public CompareSelectorViewModel ViewModel => _vm;

        public event PropertyChangedEventHandler? PropertyChanged;

        public CompareSelectorWindow(CompareSelector compareSelector)
        {
            InitializeComponent();
            SelectorHost.Content = compareSelector;
            // The cast requires the control's DataContext to already be a
            // CompareSelectorViewModel; any other type throws InvalidCastException here.
            _vm = (CompareSelectorViewModel)compareSelector.DataContext;
            DataContext = ViewModel;
            ViewModel.CloseWindowRequested += OnCloseWindowRequested;
            StateChanged += OnWindowStateChange;
            // Checked once, before OnStateChanged or OnClosing can write geometry, so it reflects
            // only what was saved before this window opened.
            _savedWindowGeometryExists = WindowGeometryHelper.HasSavedCompareSelectorWindowGeometry();
            // SourceInitialized fires after the native window handle exists but before the window
            // is shown, so saved geometry is applied before the first display.
            SourceInitialized += OnSourceInitialized;
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // Runs for every transition (minimize, maximize, restore), so the saved geometry
            // tracks the latest state.
            WindowGeometryHelper.SaveCompareSelectorWindowGeometry(this);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Geometry is saved before base.OnClosing raises Closing, so it is written even if a
            // Closing handler cancels the close.
            WindowGeometryHelper.SaveCompareSelectorWindowGeometry(this);
            base.OnClosing(e);
        }

        private void OnSourceInitialized(object? sender, EventArgs args)
        {
            if (_savedWindowGeometryExists)
            {
                WindowGeometryHelper.ApplyCompareSelectorWindowGeometry(this);
            }
        }

        private void OnMinimizeCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnMaximizeCommandExecuted(object? sender, ExecutedRoutedEventArgs? e)
        {
            // Toggle: a maximized window is restored, and a normal or minimized window is
            // maximized.
            if (WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(this);
                return;
            }

            SystemCommands.MaximizeWindow(this);
        }

        private void MaximizeCommandCanExecute(object? sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnCloseCommandExecuted(object? sender, ExecutedRoutedEventArgs? e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnTitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount of 2 means a double-click, which toggles maximize. A single press
            // starts DragMove, which needs the left button held down, as it is in this handler.
            if (e.ClickCount == 2)
            {
                OnMaximizeCommandExecuted(this, null);
            }
            else
            {
                DragMove();
            }
        }

        private void OnTitleBarMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void OnTitleBarMouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void OnTitleBarMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void OnCloseWindowRequested(object? sender, EventArgs e)
        {
            Close();
        }

        private void OnWindowStateChange(object? sender, EventArgs e)
        {
            // Both properties are computed from WindowState and have no setters, so change
            // notifications are raised by hand here.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWindowNormal)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWindowMaximized)));
        }
    }
}
