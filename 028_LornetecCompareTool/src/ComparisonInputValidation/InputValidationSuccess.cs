/*
 * Passing outcome; Completeness defaults to Complete unless set, such as Partial with one input
 * chosen.
 */
namespace Lornetec.CompareTool.ComparisonInputValidation;

public class InputValidationSuccess : InputValidationResult
{
    public override bool Succeeded => true;
    public ValidationCompleteness Completeness { get; init; } = ValidationCompleteness.Complete;
}
