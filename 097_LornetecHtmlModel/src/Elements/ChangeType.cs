namespace Lornetec.Html.Model.Elements;

/// <summary>
/// The revision state of an element when two documents are compared; MoveFrom and MoveTo mark the
/// two ends of moved content.
/// </summary>
public enum ChangeType
{
  Match,
  Delete,
  Insert,
  MoveFrom,
  MoveTo
}
