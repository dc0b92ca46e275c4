using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace Lornetec.Tabs.Avalonia.Controls;

/// <summary>The strip's owning list box: ListBox styling and ListBox's default arrow-key item
/// selection, except for keys directed at a <c>TextBox</c> inside the strip (such as an inline
/// rename editor), which are left to that editor.</summary>
public sealed class TabStripListBox : ListBox {
 /// <summary>
 /// Takes ListBox styles, since a subclass would otherwise match no ListBox theme.
 /// </summary>
 protected override Type StyleKeyOverride => typeof(ListBox);

 protected override void OnKeyDown(KeyEventArgs e) {
  // Keys aimed at an editor inside the strip belong to the editor, not to strip navigation.
  if (e.Source is Visual source) {
   // includeSelf is true, so a key raised on the TextBox itself counts.
   global::Avalonia.Controls.TextBox? activeEditor = source.FindAncestorOfType<global::Avalonia.Controls.TextBox>(true);
   // An editor outside this strip does not stop navigation.
   if (activeEditor is not null && this.IsVisualAncestorOf(activeEditor)) {
    // Returning before base leaves the key unhandled by ListBox, so arrow keys move the caret.
    return;
   }
  }

  base.OnKeyDown(e);
 }
}
