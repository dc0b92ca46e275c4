/*
 * Builds a floating ghost for a tab from its data template and positions it with a translate
 * transform instead of layout. TryCreate makes the presenter, then MoveTo sets its width and
 * offset each time it moves.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lornetec.Tabs.Avalonia.Controls;

/// <summary>A floating, non-hit-testable tab ghost built from a tab DataTemplate and moved by
/// a translate transform.</summary>
public sealed class TabGhostPresenter : ContentControl {
 readonly TranslateTransform _offset = new();

 TabGhostPresenter() {
  // Hit testing is off, so pointer input passes through to controls beneath.
  IsHitTestVisible = false;
  HorizontalAlignment = HorizontalAlignment.Left;
  VerticalAlignment = VerticalAlignment.Stretch;
  RenderTransformOrigin = RelativePoint.TopLeft;
  RenderTransform = _offset;
 }

 internal static TabGhostPresenter? TryCreate(object item, IDataTemplate template) {
  // If Build throws, null is returned and the exception goes no further.
  try {
   Control? view = template.Build(item);
   if (view is null) return null;
   // Bindings in the built view resolve against the tab item.
   view.DataContext = item;
   return new TabGhostPresenter { Content = view };
  } catch { return null; }
 }

 internal void MoveTo(Point origin, double width) {
  Width = width;
  _offset.X = origin.X; _offset.Y = origin.Y;
 }
}
