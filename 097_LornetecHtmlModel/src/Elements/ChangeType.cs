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
  MoveTo,

  // Other names the comparison, formatting and accept/reject code reads the same states under.
  // Each shares the value of the state it names, so an element set through SetInserted reads as
  // Inserted and as Insertion alike.
  None = Match,
  Unchanged = Match,
  NoChange = Match,
  Deleted = Delete,
  Deletion = Delete,
  Inserted = Insert,
  Insertion = Insert,
  MovedStart = MoveFrom,
  MovedEnd = MoveTo,

  /// <summary>A whole paragraph moved.</summary>
  Moved,
  /// <summary>A paragraph split in two.</summary>
  Split,
  /// <summary>Inserted or deleted by a grammar correction.</summary>
  GrammarInserted,
  GrammarDeleted,
  /// <summary>Content inserted or deleted as part of a whole block (e.g. an image in an added paragraph).</summary>
  BlockInsert,
  BlockDelete,
  /// <summary>A table row inserted or deleted as a whole.</summary>
  InsertedRow,
  DeletedRow,
  /// <summary>Editor redline states: removed by the editor, and the two orders of insert and remove on the same content.</summary>
  Removed,
  RemovedAfterInsert,
  InsertedAfterRemove
}
