/*
 * Pairs an operation with the document part it belongs to.
 */
namespace Lornetec.Docx.ChangeList.Models.Operations
{
    internal sealed record OperationWithPart(
        IOperation Operation, PartAnnotation Part);
}
