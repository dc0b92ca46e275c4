/*
 * Failed validation outcome with a required message; Succeeded is always false, and LogLevel
 * defaults to Error.
 */
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.ComparisonInputValidation;

public class InputValidationFailure : InputValidationResult
{
    public override bool Succeeded => false;
    public required string Message { get; init; }
    public LogLevel LogLevel { get; init; } = LogLevel.Error;
    
    /// <summary>
    /// Stays empty unless an initializer sets it.
    /// </summary>
    public string HelpArticle { get; init; } = string.Empty;
}
