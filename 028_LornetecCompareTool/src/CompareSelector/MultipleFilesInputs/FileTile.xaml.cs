/*
 * A tile that lets the user drag its bound file out as a copy once the mouse has moved far enough
 * with the left button held. Pressing records a start point, and releasing clears it. A move past
 * the system drag distance puts the item's input file under the "IInputFile" format and shows an
 * icon through SlotDragDropBehavior. It then runs the blocking drag and resets the icon and state
 * afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lornetec.CompareTool.CompareSelector.DragAndDrop;

namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;

public partial class FileTile : UserControl
{
    public static readonly DependencyProperty CompactProperty =
        DependencyProperty.Register(
            nameof(Compact),
            typeof(bool),
            typeof(FileTile),
            new PropertyMetadata(false));

    /// <summary>
    /// Null when no press is pending. It is set on left press and cleared on release or after a
    /// drag.
    /// </summary>
    private Point? _dragStartPoint;

    public bool Compact
    {
        get => (bool)GetValue(CompactProperty);
        set => SetValue(CompactProperty, value);
    }

    public FileTile()
    {
        InitializeComponent();
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);
        _dragStartPoint = e.GetPosition(this);
    }

    protected override void OnPreviewMouseMove(MouseEventArgs e)
    {
        base.OnPreviewMouseMove(e);

        // Needs a press seen by this tile, so entering with the button already held starts
        // nothing.
        if (e.LeftButton != MouseButtonState.Pressed || _dragStartPoint is null)
            return;

        var currentPosition = e.GetPosition(this);
        var diff = currentPosition - _dragStartPoint.Value;

        // The drag starts once either axis reaches its minimum; if both minimums were 4, a move of
        // (3,2) is ignored and (4,0) starts it.
        if (Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance)
            return;

        var dragData = new DataObject();
        ImageSource? fileImage = null;

        if (DataContext is MultiSelectItem item)
        {
            dragData.SetData("IInputFile", item.InputFile);
            fileImage = item.FileType;
        }
        else
        {
            // Without a MultiSelectItem there is no file to carry, so no drag begins and the start
            // point stays set.
            return;
        }

        SlotDragDropBehavior.PrepareIcon(fileImage, 56);

        try
        {
            DragDrop.DoDragDrop(this, dragData, DragDropEffects.Copy);
        }
        finally
        {
            // Runs in finally so the icon and start point are reset even if the drag throws.
            SlotDragDropBehavior.RemoveAdorner();
            _dragStartPoint = null;
            e.Handled = true;
        }
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonUp(e);
        _dragStartPoint = null;
    }
}
