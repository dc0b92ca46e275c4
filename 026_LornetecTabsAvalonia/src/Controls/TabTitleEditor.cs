using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace Lornetec.Tabs.Avalonia.Controls;

/// <summary>
/// Inline rename editor for a tab title. It stays hidden until editing starts
/// and provides the editable state, keyboard handling, and outside-press
/// commit logic.
/// </summary>
public class TabTitleEditor : TextBox
{
  /// <summary>
  /// TwoWay lets Commit and Cancel clearing the flag reach the bound source.
  /// </summary>
  public static readonly StyledProperty<bool> IsEditingProperty =
      AvaloniaProperty.Register<TabTitleEditor, bool>(
          nameof(IsEditing), defaultBindingMode: BindingMode.TwoWay);

  /// <summary>
  /// Current tab title. Editing starts from a snapshot of this value and
  /// renaming only occurs when the committed text differs from it.
  /// </summary>
  public static readonly StyledProperty<string?> TitleProperty =
      AvaloniaProperty.Register<TabTitleEditor, string?>(
          nameof(Title), defaultBindingMode: BindingMode.OneWay);

  private TopLevel? _pressHookRoot;

  /// <summary>
  /// Raised after a commit when the trimmed text is not empty and differs
  /// from <see cref="Title"/>. Escape does not raise this event.
  /// </summary>
  public event EventHandler<TabTitleRenamedEventArgs>? Renamed;

  public TabTitleEditor()
  {
    IsVisible = false;
  }

  /// <summary>Gets or sets whether the editor is the visible surface.</summary>
  public bool IsEditing
  {
    get => GetValue(IsEditingProperty);
    set => SetValue(IsEditingProperty, value);
  }

  /// <summary>Gets or sets the committed title to edit.</summary>
  public string? Title
  {
    get => GetValue(TitleProperty);
    set => SetValue(TitleProperty, value);
  }

  /// <summary>
  /// This reuses the TextBox theme and template for this subclass.
  /// </summary>
  protected override Type StyleKeyOverride => typeof(TextBox);

  /// <summary>
  /// Ends editing and emits <see cref="Renamed"/> for a valid, changed title.
  /// Empty or whitespace-only text reverts to the original title.
  /// </summary>
  public void Commit()
  {
    if (!IsEditing) return;
    // For example, "  Docs  " becomes "Docs"; a null Text stays null and renames nothing.
    var text = Text?.Trim();
    // IsEditing is cleared before Renamed is raised, so a Commit reached again from a handler or a
    // focus change hits the guard above and does nothing.
    IsEditing = false;
    if (!string.IsNullOrEmpty(text) && text != Title)
      Renamed?.Invoke(this, new TabTitleRenamedEventArgs(text));
  }

  /// <summary>Ends editing without emitting <see cref="Renamed"/>.</summary>
  public void Cancel() => IsEditing = false;

  protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
  {
    base.OnPropertyChanged(change);
    if (change.Property != IsEditingProperty) return;
    var editing = change.GetNewValue<bool>();
    IsVisible = editing;
    UpdatePressHook();
    if (!editing) return;
    // Start from the current title so a new edit never inherits the text of
    // a prior one; focus once the editor has become visible.
    Text = Title;
    Dispatcher.UIThread.Post(() =>
    {
      // The posted callback runs later, so editing may already have ended and must not regain
      // focus.
      if (!IsEditing) return;
      Focus();
      SelectAll();
    }, DispatcherPriority.Background);
  }

  protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
  {
    base.OnAttachedToVisualTree(e);
    UpdatePressHook();
  }

  protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
  {
    base.OnDetachedFromVisualTree(e);
    UpdatePressHook();
  }

  protected override void OnKeyDown(KeyEventArgs e)
  {
    base.OnKeyDown(e);
    if (!IsEditing) return;
    switch (e.Key)
    {
      case Key.Enter:
      case Key.Escape:
        // Return keyboard focus to the owning list item.
        var item = this.FindAncestorOfType<ListBoxItem>();
        if (e.Key == Key.Enter) Commit(); else Cancel();
        item?.Focus();
        e.Handled = true;
        break;
      case Key.PageUp:
      case Key.PageDown:
      case Key.End:
      case Key.Home:
      case Key.Left:
      case Key.Up:
      case Key.Right:
      case Key.Down:
        // Navigation keys stay with the editor instead of reaching the list.
        if (!e.Handled) e.Handled = true;
        break;
    }
  }

  protected override void OnLostFocus(RoutedEventArgs e)
  {
    base.OnLostFocus(e);
    if (!IsEditing) return;
    var top = TopLevel.GetTopLevel(this);
    var focused = top?.FocusManager?.GetFocusedElement() as Visual;
    // This commits only when focus moved to another element in the same window; losing focus to
    // nothing or to another window keeps the edit open.
    if (focused != null && focused != this && !this.IsVisualAncestorOf(focused)
        && TopLevel.GetTopLevel(focused) == top)
      Commit();
  }

  private void OnTopLevelPointerPressed(object? sender, PointerPressedEventArgs e)
  {
    // Presses on the editor or on its own template parts keep editing open.
    if (e.Source is Visual source && (source == this || this.IsVisualAncestorOf(source)))
      return;
    Commit();
  }

  private void UpdatePressHook()
  {
    // Register only while editing so VisualTree attach/detach—including
    // virtualized rows—cannot leak inactive editors onto their TopLevel.
    var top = IsEditing ? TopLevel.GetTopLevel(this) : null;
    // An unchanged root returns early so the handler is never added twice.
    if (top == _pressHookRoot) return;
    _pressHookRoot?.RemoveHandler(InputElement.PointerPressedEvent, OnTopLevelPointerPressed);
    _pressHookRoot = top;
    // Tunnel routing with handledEventsToo lets the editor see outside presses even when the
    // pressed control handles them itself.
    _pressHookRoot?.AddHandler(
        InputElement.PointerPressedEvent, OnTopLevelPointerPressed,
        RoutingStrategies.Tunnel, handledEventsToo: true);
  }
}
