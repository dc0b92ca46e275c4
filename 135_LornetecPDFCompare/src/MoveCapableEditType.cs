/*
 * Lists edit kinds, adding Move and MoveTarget to Equal, Delete and Insert.
 */
namespace Lornetec.PDF.Compare;

public enum MoveCapableEditType
{
    Equal,
    Delete,
    Insert,
    Move,
    MoveTarget
}
