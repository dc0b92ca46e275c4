/*
 * Common contract for edit operations: each reports its kind and an author, which may be null.
 */
namespace Lornetec.Docx.ChangeList.Models.Operations;

internal interface IOperation
{
    OperationType Type { get; }
    string? Author { get; }
}
