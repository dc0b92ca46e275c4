/*
 * Translates between change list operation types and document revisions, and classifies operation
 * types as move or table cell kinds.
 */
using System;
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.Models.Operations
{
  internal static class OperationTypeExtensions
  {
    /// <summary>
    /// MoveToDeletion and MoveToInsertion count as moves here, as well as MoveFrom and MoveTo.
    /// </summary>
    public static bool IsMoveOperation(
      this OperationType operationType)
    {
      return operationType switch
      {
        OperationType.MoveFrom => true,
        OperationType.MoveTo => true,
        OperationType.MoveToDeletion => true,
        OperationType.MoveToInsertion => true,
        _ => false
      };
    }
    
    public static bool IsTableCellOperation(
      this OperationType operationType)
    {
      return operationType switch
      {
        OperationType.CellDeletion => true,
        OperationType.CellInsertion => true,
        _ => false
      };
    }
    
    /// <summary>
    /// A null revision means unchanged text and maps to Match. Cell deletes and inserts map to
    /// plain Deletion and Insertion, so a CellDelete read here comes back from ToRevision as a
    /// Revision.Delete. Unknown revision types throw.
    /// </summary>
    public static OperationType ToOperationType(this Model.Content.Revision revision) =>
        revision switch
        {
          null => OperationType.Match,
          Model.Content.Revision.Delete => OperationType.Deletion,
          Model.Content.Revision.Insert => OperationType.Insertion,
          Model.Content.Revision.MoveFrom => OperationType.MoveFrom,
          Model.Content.Revision.MoveTo => OperationType.MoveTo,
          Model.Content.Revision.CellDelete => OperationType.Deletion,
          Model.Content.Revision.CellInsert => OperationType.Insertion,
          _ => throw new ArgumentOutOfRangeException(nameof(revision))
        };
    

    /// <summary>
    /// Builds a new revision with empty and null arguments, so only its kind carries over. Match
    /// and any type not listed, such as the cell kinds, give null. MoveToDeletion and
    /// MoveToInsertion become a plain Delete or Insert.
    /// </summary>
    public static Model.Content.Revision ToRevision(this OperationType revision) =>
      revision switch
        {
          OperationType.Match => null,
          OperationType.Deletion => new Model.Content.Revision.Delete("", null),
          OperationType.Insertion => new Model.Content.Revision.Insert("", null),
          OperationType.MoveFrom=> new Model.Content.Revision.MoveFrom("", null, null),
          OperationType.MoveTo=> new Model.Content.Revision.MoveTo("", null, null),
          OperationType.MoveToDeletion => new Model.Content.Revision.Delete("", null),
          OperationType.MoveToInsertion => new Model.Content.Revision.Insert("", null),
          _ => null
        };
    
    /// <summary>
    /// Returns a Revision, not an OperationType, built with empty strings. Only Delete and Insert
    /// are handled; any other value throws.
    /// </summary>
    public static Model.Content.Revision ToOperationType(this CustomRevision customRevision) =>
        customRevision switch
        {
          CustomRevision.Delete => new Model.Content.Revision.Delete("", ""),
          CustomRevision.Insert => new Model.Content.Revision.Insert("", ""),
          _ => throw new ArgumentOutOfRangeException(nameof(customRevision)),
        };

    }
}
