/*
 * Code-behind for the recent-files pane that resizes it from a drag thumb and replaces the list
 * box's default left-button handling. A plain left press records the pressed row and position and
 * suppresses the default selection change. Moving past the system drag threshold starts a copy
 * drag of the selected rows, or of the pressed row alone. Releasing without a drag selects only
 * the pressed row. The three pressed-state fields are shared by these handlers and are cleared
 * after each gesture.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Lornetec.CompareTool.CompareSelector.DragAndDrop;
using log4net;

namespace Lornetec.CompareTool.CompareSelector.RecentDocuments
{
    public partial class RecentFilesPane
    {
        /// <summary>
        /// When true, the pane fades to 0.1 opacity and stops hit-testing during its own drags, so
        /// elements underneath can be hit.
        /// </summary>
        public static readonly DependencyProperty IsOverlappingSelectorProperty =
            DependencyProperty.Register(
                nameof(IsOverlappingSelector),
                typeof(bool),
                typeof(RecentFilesPane),
                new PropertyMetadata(false));
        private static readonly ILog Log = LogManager.GetLogger(typeof(RecentFilesPane));

        private ListBoxItem? _pressedItem;
        private RecentFileViewModel? _pressedFile;
        private Point? _pressedInListBoxPosition;
        public bool IsOverlappingSelector
        {
            get => (bool)GetValue(IsOverlappingSelectorProperty);
            set => SetValue(IsOverlappingSelectorProperty, value);
        }

        public RecentFilesPane()
        {
            InitializeComponent();
        }

        private void History_DragDelta(object? sender, DragDeltaEventArgs e)
        {
            // Width grows as the thumb moves left. Example: ActualWidth 300 and a change of -20
            // give 320. Math.Max keeps the upper bound at least MinWidth, because Math.Clamp
            // throws when min exceeds max.
            double newWidth = ActualWidth - e.HorizontalChange;
            Width = Math.Clamp(newWidth, MinWidth, Math.Max(MinWidth, MaxWidth));
        }

        private void RecentFilesListBox_OnPreviewMouseLeftButtonDown(
            object sender,
            MouseButtonEventArgs e)
        {
            ClearPressedState();
            // A press with Ctrl, Shift or another modifier is left to the list box's own
            // multi-select handling.
            if (System.Windows.Input.Keyboard.Modifiers != ModifierKeys.None) return;

            var item = ((DependencyObject)e.OriginalSource).FindAncestor<ListBoxItem>();
            if (item?.DataContext is not RecentFileViewModel recentFile) return;

            _pressedItem = item;
            _pressedFile = recentFile;
            _pressedInListBoxPosition = e.GetPosition(RecentFilesListBox);
            item.Focus();
            // Marking the press handled stops the list box from changing the selection on press,
            // so a drag can start from an existing multi-selection.
            e.Handled = true;
        }

        private void RecentFilesListBox_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed ||
                !_pressedInListBoxPosition.HasValue ||
                _pressedFile == null)
            {
                return;
            }

            Vector movedBy = e.GetPosition(RecentFilesListBox) -
                             _pressedInListBoxPosition.Value;
            // The handler keeps waiting only while both axes are under their thresholds; a move
            // past either one starts the drag.
            if (Math.Abs(movedBy.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(movedBy.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            var draggedFiles = RecentFilesListBox.SelectedItems
                .Cast<object>()
                .OfType<RecentFileViewModel>()
                .ToList();
            // Dragging a row that is not selected drags that row alone, not the current selection.
            if (!draggedFiles.Contains(_pressedFile))
                draggedFiles = [_pressedFile];

            var dragData = new DataObject();
            // The data object carries only the identifiers of the dragged files, under a custom
            // format key.
            dragData.SetData(
                "LornetecResourceIdentifier",
                draggedFiles.Select(f => f.RecentFile.Url).ToArray());
            SlotDragDropBehavior.PrepareIcon(
                _pressedFile.FileType,
                56,
                draggedFiles.Count);
            try
            {
                SetDragOverlayActive(true);
                var timing = FileAddTiming.Start(Log, "recent drag");
                // DoDragDrop blocks until the drop completes or is cancelled, so the finally block
                // runs only after the whole drag is over.
                var effects = timing.WhileCurrent(() => DragDrop.DoDragDrop(
                    RecentFilesListBox,
                    dragData,
                    DragDropEffects.Copy));
                timing.Mark($"drag returned ({effects})");
            }
            finally
            {
                SetDragOverlayActive(false);
                SlotDragDropBehavior.RemoveAdorner();
                // Clearing here also leaves the button-up handler nothing to act on, so a finished
                // drag does not collapse the selection.
                ClearPressedState();
                e.Handled = true;
            }
        }

        private void RecentFilesListBox_OnPreviewMouseLeftButtonUp(
            object sender,
            MouseButtonEventArgs e)
        {
            // The handler acts only when a plain press on a row was recorded; modifier presses and
            // completed drags leave these fields null.
            if (_pressedItem == null || _pressedFile == null) return;

            RecentFilesListBox.SelectOnlyAndUpdateRangeAnchor(_pressedFile);
            _pressedItem.Focus();
            ClearPressedState();
            e.Handled = true;
        }

        private void ClearPressedState()
        {
            _pressedItem = null;
            _pressedFile = null;
            _pressedInListBoxPosition = null;
        }

        private void SetDragOverlayActive(bool active)
        {
            bool isDragging = active && IsOverlappingSelector;
            Opacity = isDragging ? 0.1 : 1;
            IsHitTestVisible = !isDragging;
        }
    }
}
