using System.Collections.Generic;

namespace Lornetec.Tabs.Avalonia.Hosting;

/// <summary>A transition-copy policy: handoff cancellation versus deliberate closing.</summary>
public static class NativeContentReconciler {
 /// <summary>Whether a detached native surface belongs to a close/quarantine transition.</summary>
 public static bool ShouldMarkClosing(bool cancelled, bool present, bool isWeb) => !cancelled && present && isWeb;

 /// <summary>Splits the native surfaces into those to attach, park and dispose, and picks the
 /// visible one.</summary>
 public static Result Reconcile(IReadOnlyList<object> items, System.Func<object, bool> isNative, ISet<object> attached, ISet<object> closing, object? selectedItem) {
  // Reference equality keeps two items that compare equal as values tracked as separate surfaces.
  HashSet<object> alive = new(ReferenceEqualityComparer.Instance);
  List<object> toAttach = new();
  foreach (object item in items)
   if (isNative(item)) { alive.Add(item); if (!attached.Contains(item)) toAttach.Add(item); }

  // Absent native surfaces that are not mid-close are parked, not disposed.
  var toPark = new List<object>(); var toDispose = new List<object>();
  // Only attached surfaces missing from items are parked or disposed; one still present stays put.
  foreach (object parked in attached) {
   if (alive.Contains(parked)) continue;
   // Only a surface marked closing is disposed; any other absent surface is parked so it can be
   // re-attached without being rebuilt.
   if (closing.Contains(parked)) toDispose.Add(parked);
   else toPark.Add(parked);
  }
  // The selection is visible only when it is a live native item; otherwise nothing native is
  // shown.
  object? visible = selectedItem != null && alive.Contains(selectedItem) ? selectedItem : null;
  return new Result(toAttach, toPark, toDispose, visible);
 }

 /// <summary>The outcome of a reconciliation: surfaces to attach, park and dispose, and the
 /// visible item.</summary>
 public readonly record struct Result(IReadOnlyList<object> ToAttach, IReadOnlyList<object> ToPark, IReadOnlyList<object> ToDispose, object? VisibleItem);
}
