namespace Lornetec.Html.Model.Processing;

/// <summary>
/// Specifies how to handle processing of HTML list elements
/// (list containers and list items).
/// </summary>
public enum ListHandling
{
  /// <summary>
  /// List containers and list items should be maintained as such.
  /// </summary>
  None,

  /// <summary>
  /// List containers and list items should be unwrapped where possible:
  /// All list containers will be stripped away,
  /// and remaining list items will have an associated list marker.
  /// </summary>
  UnwrapListContainers,
}
