/*
 * Pairs the DTO of the wrapped operation with its part, unchanged, so both serialize together.
 */
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;

namespace Lornetec.Docx.ChangeList.Json.DTO;

internal static class OperationWithPartDtoExtensions
{
	public static OperationWithPartDto ToDto(this OperationWithPart operationWithPart)
	{
		return new OperationWithPartDto(operationWithPart.Operation.ToDto(), operationWithPart.Part);
	}
}
