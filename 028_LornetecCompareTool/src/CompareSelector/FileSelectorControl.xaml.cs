/*
 * Code-behind for the file picker view, forwarding XAML events to the FileSelectorControlViewModel
 * held in DataContext. A drag started on the panel carries a FileSelectorMoveDropData naming this
 * side. A drop on the drag zone either passes that source side to the view model or hands external
 * data to it inside a FileAddTiming scope. While a drag is over the control, the left and right
 * selectors of the parent's single-compare view model are both flagged as dragging, and the drop
 * and leave handlers clear that flag. Visibility handlers move focus to the text or password box.
 * Password input is copied into the view model. Most handlers send exceptions to ExceptionsPubSub
 * rather than letting them escape the event.
 */
using Lornetec.CompareTool.CompareSelector.DragAndDrop;
using Lornetec.CompareTool.CompareSelector.SingleUi;
using Lornetec.ExceptionHandling;
using Lornetec.WPF.Extensions;
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lornetec.CompareTool.CompareSelector {

    /// <summary>
    /// This is the control for <see cref="SelectableInput"/>
    /// It shows a simple picker for a file.
    /// </summary>
    public partial class FileSelectorControl {
        /// <summary>
        /// Used only as the logger given to FileAddTiming for external drops.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(FileSelectorControl));

        public FileSelectorControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Cast on every access; it throws if DataContext is another type and yields null if
        /// DataContext is unset.
        /// </summary>
        private FileSelectorControlViewModel Model => (FileSelectorControlViewModel)DataContext;

        /// <summary>
        /// NewValue is cast to bool? with null counting as false, so focus moves only when the
        /// value changes to true.
        /// </summary>
        private void TextBox_Loaded(object sender, DependencyPropertyChangedEventArgs e) {
            try {
                var isVisible = (bool?)e.NewValue ?? false;
                if (isVisible) {
                    if (sender is TextBox textBox) {
                        textBox.Focus();
                    }
                }
            }
            catch (Exception exception) {
                ExceptionsPubSub.Instance.RequestHandling(exception);
            }
        }

        private void FileSelectorControlOnDragEnter(object sender, DragEventArgs e) {
            // Allows move, copy and scroll for any incoming data; no data type is checked here.
            e.Effects = DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Scroll;
            ToggleIsDragging(true);
        }

        private void FileSelectorControlOnDragLeave(object sender, DragEventArgs e) {
            ToggleIsDragging(false);
        }

        /// <summary>
        /// A drop on the whole control only clears the dragging flag; the data itself is read in
        /// DragZone_OnDrop.
        /// </summary>
        private void DotCopyFileSelectorUControl_OnDrop(object sender, DragEventArgs e) {
            try {
                ToggleIsDragging(false);
            }
            catch (Exception exception) {
                ExceptionsPubSub.Instance.RequestHandling(exception);
            }
        }

        private void DragDocument_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                // No drag starts while a comparison runs or when the sender is not a
                // FrameworkElement.
                if (Model.ParentViewModel.Comparing
                    || sender is not FrameworkElement frameworkElement) {
                    return;
                }

                // When dragging occurs from here, it's always for a move drag.
                // It can never be for a copy drag since that's for external applications and the panel in this control isn't used then.
                var moveDragData = FileSelectorMoveDropData.From(Model.Side);
                // DoDragDrop blocks until the drag ends; DragZone_OnDrop on the target recognises
                // the payload by its type.
                DragDrop.DoDragDrop(frameworkElement, new DataObject(moveDragData), DragDropEffects.Move);
            }
            catch (Exception exception) {
                ExceptionsPubSub.Instance.RequestHandling(exception);
            }
        }

        private void DragZone_OnDrop(object sender, DragEventArgs args) {
            // Drops are ignored while comparing; this check sits before the try, so the finally
            // block is not reached on this path.
            if (Model.ParentViewModel.Comparing) {
                return;
            }
            try {
                // Marking the routed event handled keeps ordinary Drop handlers on parent elements
                // from processing it again.
                args.Handled = true;

                var dataObject = args.Data;
                // The as cast yields null for any other payload, such as data from another
                // application, which then takes the external path.
                var moveDragData = dataObject.GetData(typeof(FileSelectorMoveDropData)) as FileSelectorMoveDropData;

                if (moveDragData is not null) {
                    Model.HandleFileSelectorMoveDrop(moveDragData.SourceSide);
                }
                else {
                    // External handling runs inside a FileAddTiming scope labelled drop that uses
                    // this class's logger.
                    FileAddTiming.ForDrop(Log, "drop").WhileCurrent(() => Model.HandleExternalDragAndDrop(dataObject));
                }
            }
            catch (Exception exception) {
                ExceptionsPubSub.Instance.RequestHandling(exception);
            }
            finally {
                // Runs after success or a caught exception, so both selectors leave the dragging
                // state.
                ToggleIsDragging(false);
            }
        }

        /// <summary>
        /// Both sides are set, not only this control's, so the left and right selectors change
        /// state together during any drag.
        /// </summary>
        private void ToggleIsDragging(bool value) {
            SingleCompareSelectorControlViewModel singleCompareSelectorControlViewModel = Model.ParentViewModel.SingleCompareSelectorControlViewModel;
            singleCompareSelectorControlViewModel.LeftFileSelectorControlViewModel.SetIsDragging(value);
            singleCompareSelectorControlViewModel.RightFileSelectorControlViewModel.SetIsDragging(value);
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) {
            // PasswordBox.Password cannot be bound in XAML, so it is copied on every change.
            Model.DocumentPassword = PasswordBox.Password;
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e) {
            try {
                // Enter submits only when the view model accepts password entry; marking it
                // handled stops further processing of the key.
                if (e.Key == Key.Enter && Model.DocumentAcceptsPasswordEntry) {
                    Model.SubmitEnteredPassword(PasswordBox.Password);
                    e.Handled = true;
                }
            }
            catch (Exception exception) {
                ExceptionsPubSub.Instance.RequestHandling(exception);
            }
        }

        /// <summary>
        /// Same visibility pattern as TextBox_Loaded, focusing the sending password box.
        /// </summary>
        private void PasswordBox_Loaded(object sender, DependencyPropertyChangedEventArgs e) {
            try {
                var isVisible = (bool?)e.NewValue ?? false;
                if (isVisible) {
                    if (sender is PasswordBox passwordBox) {
                        passwordBox.Focus();
                    }
                }
            }
            catch (Exception exception) {
                ExceptionsPubSub.Instance.RequestHandling(exception);
            }
        }

        private void PasswordPanel_OnLoaded(object sender, DependencyPropertyChangedEventArgs e) {
            try {
                // object.Equals treats null or a non-bool value as false instead of failing a
                // cast; the named PasswordBox is focused, not the sender.
                bool isVisible = object.Equals(e.NewValue, true);
                if (isVisible) {
                    PasswordBox.Focus();
                }
            }
            catch (Exception exception) {
                ExceptionsPubSub.Instance.RequestHandling(exception);
            }
        }
    }
}
