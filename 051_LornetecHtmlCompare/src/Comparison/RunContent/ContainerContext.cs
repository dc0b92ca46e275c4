/*
 * Tracks which containers are open while content is rebuilt under a root. New containers nest
 * inside the innermost open one. Closing a container that is not innermost reopens the containers
 * inside it as childless clones.
 */
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.RunContent;

internal class ContainerContext {
  private readonly HtmlContainer root;
  private readonly List<HtmlContainer> active = [];

  public ContainerContext(HtmlContainer rootContainer) {
    root = rootContainer;
  }

  public HtmlContainer ActiveContainer {
    get => active.LastOrDefault() ?? root;
  }

  public void OpenContainer(HtmlContainer container) {
    ActiveContainer.Add(container);
    active.Add(container);
  }

  /// <summary>
  /// Example: with [b, i, u] open, closing i's type removes i, then adds a clone of u under b,
  /// leaving [b, u'].
  /// </summary>
  public void CloseContainer(Type type) {
    int ixContainer = active.FindLastIndex(c => c.GetType() == type);
    active.RemoveAt(ixContainer);

    HtmlContainer parent = ixContainer == 0 ? root : active[ixContainer - 1];

    for(int ix = ixContainer; ix < active.Count; ++ix) {
      HtmlContainer clone = (HtmlContainer)active[ix].CloneWithoutChildren();

      parent.Add(clone);
      active[ix] = clone;
      parent = clone;
    }
  }
}
