/*
 * Pairs an operation DTO with a PartAnnotation in one record.
 */
using Lornetec.Docx.ChangeList.Models.Operations;

namespace Lornetec.Docx.ChangeList.Json.DTO;

public record OperationWithPartDto(
    OperationDto Operation,
    PartAnnotation Part)
{
}
